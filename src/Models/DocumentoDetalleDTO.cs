namespace MauiApp6.Models
{
    /// <summary>
    /// A detail line of a pending document from the server.
    /// </summary>
    public class DocumentoDetalleDTO
    {
        public int? IdDetalle { get; set; }
        public int IdDocumento { get; set; }
        public int? IdInventario { get; set; }
        public string? Descripcion { get; set; }
        public decimal? Cantidad { get; set; }
        public decimal? Precio { get; set; }
        public decimal? Costo { get; set; }
        public decimal? Devolucion { get; set; }
    }
}
