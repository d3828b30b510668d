using System;
using SQLite;

namespace MauiApp6.Models
{
    [Table("Cortes")]
    public class Cortes
    {
        [PrimaryKey, AutoIncrement]
        public int IdCorte { get; set; }

        /// <summary>
        /// Holding only the date lets closings of the same day compare equal whatever the time.
        /// </summary>
        public DateTime DiaCorte { get; set; }       // Fecha solo day (00:00:00) para agrupar validaciones

        /// <summary>
        /// The default is local time at construction; rows loaded from SQLite overwrite it with the
        /// stored value.
        /// </summary>
        public DateTime FechaHora { get; set; } = DateTime.Now;  // Fecha y hora del registro

        public decimal TotalVentas { get; set; }          // Total de ventas (contado + crédito)

        public decimal TotalVentasContado { get; set; }   // Ventas de contado

        public decimal TotalVentasCredito { get; set; }   // Ventas a crédito

        public decimal TotalAbonos { get; set; }          // Abonos recibidos

        public decimal TotalAbonosCredito { get; set; }   // Abonos de créditos

        public decimal TotalIngresos { get; set; }        // Ingresos

        public decimal TotalRetiros { get; set; }         // Retiros

        public decimal GranTotal { get; set; }            // Gran total (corte final)

        public int NumeroNotas { get; set; }              // Cantidad de notas registradas

        public bool Sincronizado { get; set; }            // Para sincronizar con servidor
    }
}
