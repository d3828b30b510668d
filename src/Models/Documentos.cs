/*
 * SQLite-net row for the Documentos table whose key is auto-incremented on insert. Its NOT NULL
 * columns default to the current time, status "A" and unsynchronized.
 */
using System;
using SQLite;

namespace MauiApp6.Models
{
    [Table("Documentos")]
    public class Documentos
    {
        [PrimaryKey, AutoIncrement]
        public int idDocumento { get; set; }

        [NotNull]
        public DateTime Fecha { get; set; } = DateTime.Now;

        [NotNull]
        public decimal Total { get; set; }

        [NotNull]
        public int idTipo { get; set; }          // 5 = ENTRADA, otros = SALIDA

        [NotNull]
        public string Status { get; set; } = "A";

        public string Serie { get; set; }

        public int Folio { get; set; }

        [NotNull]
        public bool Sincronizado { get; set; } = false;

        public string Observaciones { get; set; }

        /// <summary>
        /// Computed from idTipo and never stored; only 5 maps to "Entrada", so 0, 1 or any other
        /// value shows "Salida".
        /// </summary>
        [Ignore]
        public string Tipo =>
            idTipo == 5 ? "Entrada" : "Salida";
    }
}
