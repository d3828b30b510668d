/*
 * Drives a customer-facing screen: shows or hides it and switches among welcome, advertising,
 * sale, product detail, running total and payment-result views.
 */
namespace MauiApp6.Services
{
    public interface ICustomerDisplayService
    {
        bool IsSecondaryDisplayAvailable { get; }
        bool EstaEnModoPublicidad { get; }
        void MostrarPantallaCliente();
        void OcultarPantallaCliente();
        /// <summary>
        /// cantidadArticulos is 0 when callers omit it.
        /// </summary>
        void ActualizarTotal(decimal total, int cantidadArticulos = 0);
        /// <summary>
        /// cantidad is decimal, so bulk (esGranel) items can carry fractional quantities; imagePath
        /// is optional.
        /// </summary>
        void MostrarDetalleProducto(string descripcion, decimal precio, decimal cantidad, decimal subtotal, bool esGranel, string? imagePath = null);
        void RestaurarPantallaVenta();
        void MostrarCobroExitoso(decimal total, decimal pagoCon, decimal cambio);
        void MostrarBienvenida();
        void MostrarPublicidad(string url);
        void MostrarModoVenta();
    }
}
