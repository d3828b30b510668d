/*
 * Two keyboard kinds, text or numeric, that callers can choose between.
 */
namespace MauiApp6.Models
{
    public enum TipoTeclado
    {
        Texto,
        Numerico
    }
}
