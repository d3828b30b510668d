/*
 * Transfer shape for one document. Every field except IdDocumento and Folio is nullable, so an
 * absent value arrives as null rather than zero or false.
 */
using System;

namespace MauiApp6.Models
{
    public class DocumentoPendienteDTO
    {
        public int IdDocumento { get; set; }
        public int Folio { get; set; }
        public int? IdEmpresa { get; set; }
        public int? IdAsociado { get; set; }
        public int? IdDispositivo { get; set; }
        public int? IdTipo { get; set; }
        public int? IdUsuario { get; set; }
        public DateTime? Fecha { get; set; }
        public decimal? Total { get; set; }
        public decimal? Saldo { get; set; }
        public decimal? Abono { get; set; }
        public string? Status { get; set; }
        public int? IdVendedor { get; set; }
        public string? Serie { get; set; }
        public bool? Credito { get; set; }
        public bool? Saldada { get; set; }
        /// <summary>
        /// Kept as a plain string; nothing here checks its format.
        /// </summary>
        public string? UUID { get; set; }
    }
}
