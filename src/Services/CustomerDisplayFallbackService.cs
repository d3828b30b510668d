/*
 * Implements the customer display service with no effect, for when no second screen exists: every
 * method does nothing, so callers can invoke them unconditionally.
 */
namespace MauiApp6.Services;

public class CustomerDisplayFallbackService : ICustomerDisplayService
{
    /// <summary>
    /// Always false, so callers can skip customer-screen content; advertising mode is likewise
    /// always off.
    /// </summary>
    public bool IsSecondaryDisplayAvailable => false;
    public bool EstaEnModoPublicidad => false;

    public void MostrarPantallaCliente() { }
    public void OcultarPantallaCliente() { }
    public void ActualizarTotal(decimal total, int cantidadArticulos = 0) { }
    public void MostrarDetalleProducto(string descripcion, decimal precio, decimal cantidad, decimal subtotal, bool esGranel, string imagePath = null) { }
    public void RestaurarPantallaVenta() { }
    public void MostrarCobroExitoso(decimal total, decimal pagoCon, decimal cambio) { }
    public void MostrarBienvenida() { }
    public void MostrarPublicidad(string url) { }
    public void MostrarModoVenta() { }
}
