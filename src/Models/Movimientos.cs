using System;
using SQLite;

namespace MauiApp6.Models
{
    /// <summary>
    /// Cash movement; idCorte stays null until the movement is tied to a closing.
    /// </summary>
    [Table("Movimientos")]
    public class Movimientos
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [NotNull]
        public DateTime Fecha { get; set; } = DateTime.Now;

        [NotNull]
        public string Tipo { get; set; }   // INGRESO o RETIRO

        [NotNull]
        public decimal Monto { get; set; }

        public string Observaciones { get; set; }

        // Corte
        [NotNull]
        public bool Corte { get; set; }

        // FK opcional para cuando se acepta el corte
        public int? idCorte { get; set; }  // opcional, solo si aceptas
    }

}
