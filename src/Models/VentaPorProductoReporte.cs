/*
 * Per-product quantity total with the product's line id and line description attached.
 */
namespace MauiApp6.Models
{
    public class VentaPorProductoReporte
    {
        public int ProductoId { get; set; }
        public string Descripcion { get; set; }
        public decimal CantidadTotal { get; set; } // Suma de piezas vendidas

        public int IdLinea { get; set; }
        public string LineaDescripcion { get; set; }
    }
}
