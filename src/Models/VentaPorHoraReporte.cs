namespace MauiApp6.Models
{
    public class VentaPorHoraReporte
    {
        public int Hora { get; set; }           // De 0 a 23
        /// <summary>
        /// Hour 9 displays as "09:00 - 09:59".
        /// </summary>
        public string RangoHora => $"{Hora:D2}:00 - {Hora:D2}:59"; // Para mostrar visualmente
        public int Tickets { get; set; }        // Cantidad de transacciones
        public decimal TotalVendido { get; set; } // Dinero total
    }
}
