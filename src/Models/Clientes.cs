/*
 * Local SQLite row for one customer, keyed by IdCliente with no autoincrement; Saldo is what the
 * customer owes, and Sincronizado false marks a row still to upload.
 */
using SQLite;

namespace MauiApp6.Models
{
    public class Clientes
    {
        [PrimaryKey]
        public int IdCliente { get; set; }

        public string Nombre { get; set; }

        public string Direccion { get; set; }

        public string Telefono { get; set; }

        public string WhatsApp { get; set; }

        public bool Credito { get; set; }

        public decimal Saldo { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public bool Sincronizado { get; set; }
    }
}
