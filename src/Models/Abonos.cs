using System;
using SQLite;

namespace MauiApp6.Models
{
    /// <summary>
    /// A payment on a sale; idCorte stays null until a closing takes it.
    /// </summary>
    public class Abonos
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int idEmpresa { get; set; }

        [Indexed]
        public int idVenta { get; set; }

        public string VentaUUID { get; set; }

        public int idCliente { get; set; }

        public int idDispositivo { get; set; }

        public DateTime Fecha { get; set; }

        public decimal Abono { get; set; }

        public bool Sincronizado { get; set; }

        public bool Corte { get; set; }

        public int? idCorte { get; set; }
    }
}
