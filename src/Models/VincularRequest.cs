/*
 * Carries a company key, an Android id and an optional alias.
 */
namespace MauiApp6.Models
{
    public class VincularRequest
    {
        public string ClaveEmpresa { get; set; }
        public string AndroidId { get; set; }
        public string? AliasCaja { get; set; }
    }
}
