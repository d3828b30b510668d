namespace MauiApp6.Services
{
    /// <summary>
    /// Tickets for the 58 mm printer: the same tickets in 32 columns.
    /// </summary>
    public class ServicioImpresionTickets58mm : ServicioImpresionTickets
    {
        public ServicioImpresionTickets58mm(IBluetoothService bluetoothService) : base(bluetoothService)
        {
        }

        protected override int Ancho => 32;
    }
}
