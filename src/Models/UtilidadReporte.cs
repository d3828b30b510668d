/*
 * Per-product totals; Utilidad is ImporteTotal minus CostoTotal, e.g. 150 - 90 = 60, and goes
 * negative when cost exceeds revenue.
 */
namespace MauiApp6.Models
{
    public class UtilidadReporte
    {
        public int ProductoId { get; set; }
        public string Descripcion { get; set; }
        public decimal CantidadTotal { get; set; }
        public decimal ImporteTotal { get; set; }
        public decimal CostoTotal { get; set; }

        // Propiedad calculada automáticamente
        public decimal Utilidad => ImporteTotal - CostoTotal;
    }
}
