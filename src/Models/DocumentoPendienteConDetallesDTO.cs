/*
 * Groups one pending document header with its detail lines; either may be null.
 */
using System.Collections.Generic;

namespace MauiApp6.Models
{
    public class DocumentoPendienteConDetallesDTO
    {
        public DocumentoPendienteDTO? Documento { get; set; }
        public List<DocumentoDetalleDTO>? Detalles { get; set; }
    }
}
