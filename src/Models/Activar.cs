/*
 * Carries a company string, a timestamp and an Android identifier together.
 */
namespace MauiApp6.Models
{
    public class Activar
    {
        public string? Empresa { get; set; }

        public DateTime Fecha { get; set; }

        public string? AndroidId { get; set; }
    }
}
