namespace MauiApp6.Models
{
    /// <summary>
    /// What the quantity popup hands back: the quantity and the chosen price.
    /// </summary>
    public class CantidadPrecioResult
    {
        public decimal Cantidad { get; set; }
        public decimal Precio { get; set; }
    }
}
