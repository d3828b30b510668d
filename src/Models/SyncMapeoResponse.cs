/*
 * Pairs a temporary id with its real id counterpart.
 */
namespace MauiApp6.Models
{
    public class SyncMapeoResponse
    {
        public int IdTemporal { get; set; }
        public int IdReal { get; set; }
    }
}
