/*
 * Carries one Activo flag, which is false unless assigned.
 */
namespace MauiApp6.Models
{
    public class ValidacionDispositivoResponse
    {
        public bool Activo { get; set; }
    }
}
