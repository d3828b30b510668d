/*
 * Lays out sales tickets, cash movements, cash closings and warehouse documents as fixed-width
 * text lines and sends them to a Bluetooth printer. Each public method builds a Ticket whose
 * chained calls append encoded text and ESC/POS commands to one byte list. Every ticket starts
 * with the bold, centered title from Encabezado. EnviarAsync then wraps those bytes with reset,
 * code page, an optional drawer command, feeds and the cut. Ancho sets the column count for every
 * layout, and the 58 mm subclass changes only that.
 */
using System.Text;
using MauiApp6.Models;

namespace MauiApp6.Services
{
    /// <summary>
    /// Tickets for the 80 mm printer (48 columns), sent as ESC/POS bytes to the paired Bluetooth printer.
    /// </summary>
    public class ServicioImpresionTickets
    {
        private readonly IBluetoothService _bluetoothService;
        private static readonly Encoding Cp1252;

        /// <summary>
        /// On .NET, GetEncoding(1252) fails until the code-pages provider is registered. Doing both
        /// once in the static constructor makes Cp1252 ready before any Ticket encodes text.
        /// </summary>
        static ServicioImpresionTickets()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Cp1252 = Encoding.GetEncoding(1252);
        }

        public ServicioImpresionTickets(IBluetoothService bluetoothService)
        {
            _bluetoothService = bluetoothService;
        }

        /// <summary>Characters in one printed line.</summary>
        protected virtual int Ancho => 48;

        public Task ImprimirTicketAsync(string impresora, Ventas venta, Clientes cliente, List<VentasDetalle> detalles,
            bool abrirCajon, string? copia = null, bool copiaNegocio = false)
        {
            var t = Encabezado();
            if (!string.IsNullOrEmpty(copia)) t.Centro(copia);
            t.Linea($"Venta: {venta.Serie}{venta.Id}").Linea($"Fecha: {venta.Fecha:dd/MM/yyyy HH:mm}");
            if (cliente != null) t.Linea($"Cliente: {cliente.Nombre}");
            t.Separador();
            foreach (var d in detalles)
            {
                t.Linea(d.Descripcion);
                // The quantity printed is net of returns, Cantidad minus Devolucion, with at most
                // three decimals: 3 sold and 0.5 returned print "2.5 x". The amount column is
                // ImporteTotal as stored.
                t.Columnas($"  {d.Cantidad - d.Devolucion:0.###} x {d.Precio:C2}", $"{d.ImporteTotal:C2}");
            }
            t.Separador().Negrita().Columnas("TOTAL", $"{venta.Total:C2}").SinNegrita();
            // Credit sales show the outstanding balance, and cash sales show the amount tendered
            // and the change instead.
            if (venta.Credito)
            {
                t.Linea("Venta a Crédito").Columnas("Saldo", $"{venta.Saldo:C2}");
            }
            else
            {
                t.Columnas("Pagó con", $"{venta.PagoCon:C2}").Columnas("Cambio", $"{venta.Cambio:C2}");
            }
            if (copiaNegocio)
            {
                // Two blank feeds leave room to sign. The centered rule is Ancho minus 8
                // underscores, so 40 at 48 columns or 24 at 32.
                t.Avanzar().Avanzar().Centro(new string('_', Ancho - 8)).Centro("Firma del cliente");
            }
            t.Centro("¡Gracias por su compra!");
            return EnviarAsync(impresora, t, abrirCajon);
        }

        public Task ImprimirMovimientoAsync(string impresora, Movimientos movimiento)
        {
            var t = Encabezado().Centro($"MOVIMIENTO DE CAJA: {movimiento.Tipo?.ToUpper()}")
                .Linea($"Fecha: {movimiento.Fecha:dd/MM/yyyy HH:mm}")
                .Separador().Negrita().Columnas("Monto", $"{movimiento.Monto:C2}").SinNegrita();
            if (!string.IsNullOrEmpty(movimiento.Observaciones)) t.Linea(movimiento.Observaciones);
            return EnviarAsync(impresora, t, false);
        }

        public Task ImprimirCorteAsync(string impresora, DateTime fechaCorte, decimal totalVendido, int numeroNotas,
            decimal totalIngresos, decimal totalRetiros, decimal granTotal, List<Movimientos> movimientos, decimal totalAbonos,
            decimal totalVentasContado, decimal totalVentasCredito, decimal totalAbonosCredito)
        {
            var t = Encabezado().Centro("CORTE DE CAJA").Linea($"Fecha: {fechaCorte:dd/MM/yyyy}").Separador()
                .Columnas("Notas", numeroNotas.ToString())
                .Columnas("Total vendido", $"{totalVendido:C2}")
                .Columnas("Ventas de contado", $"{totalVentasContado:C2}")
                .Columnas("Ventas a crédito", $"{totalVentasCredito:C2}")
                .Columnas("Abonos", $"{totalAbonos:C2}")
                .Columnas("Abonos a crédito", $"{totalAbonosCredito:C2}")
                .Columnas("Ingresos", $"{totalIngresos:C2}")
                .Columnas("Retiros", $"{totalRetiros:C2}");
            // The movements block, with its own separator and heading, is printed only when the
            // closing has movements.
            if (movimientos.Count > 0)
            {
                t.Separador().Linea("Movimientos:");
                foreach (var m in movimientos) t.Columnas($"{m.Fecha:HH:mm} {m.Tipo}", $"{m.Monto:C2}");
            }
            t.Separador().Negrita().Columnas("TOTAL EN CAJA", $"{granTotal:C2}").SinNegrita();
            return EnviarAsync(impresora, t, false);
        }

        public Task ImprimirDocumentoAlmacenAsync(string impresora, Documentos documento, List<DocumentosDetalle> detalles)
        {
            var t = Encabezado().Centro($"{documento.Tipo} {documento.Serie}{documento.Folio}")
                .Linea($"Fecha: {documento.Fecha:dd/MM/yyyy HH:mm}").Separador();
            foreach (var d in detalles)
            {
                t.Linea(d.Descripcion).Columnas($"  {d.Cantidad:0.###} x {d.Costo:C2}", $"{d.TotalCosto:C2}");
            }
            t.Separador().Negrita().Columnas("TOTAL", $"{documento.Total:C2}").SinNegrita();
            if (!string.IsNullOrEmpty(documento.Observaciones)) t.Linea(documento.Observaciones);
            return EnviarAsync(impresora, t, false);
        }

        private Ticket Encabezado()
        {
            var t = new Ticket(Ancho);
            // With no "TicketTitulo" preference the default is empty and Centro adds no line, so
            // the ticket starts with only the bold on and bold off commands.
            t.Negrita().Centro(Preferences.Default.Get("TicketTitulo", "")).SinNegrita();
            return t;
        }

        private Task EnviarAsync(string impresora, Ticket ticket, bool abrirCajon)
        {
            // Initialize resets the printer state left by any previous job, and the code page is
            // chosen before any text so the Cp1252 bytes print as encoded. The drawer command goes
            // ahead of the ticket content.
            var bytes = new List<byte>();
            bytes.AddRange(EscPosCommands.Initialize);
            bytes.AddRange(EscPosCommands.SelectCodePage1252);
            if (abrirCajon) bytes.AddRange(EscPosCommands.OpenCashDrawer);
            bytes.AddRange(ticket.Bytes);
            // Three line feeds push the last printed line out before the cut command.
            bytes.AddRange(EscPosCommands.FeedLine);
            bytes.AddRange(EscPosCommands.FeedLine);
            bytes.AddRange(EscPosCommands.FeedLine);
            bytes.AddRange(EscPosCommands.Cut);
            return _bluetoothService.PrintBytesAsync(impresora, bytes.ToArray());
        }

        /// <summary>Builds the text of a ticket, line by line, in code page 1252.</summary>
        private sealed class Ticket(int ancho)
        {
            public readonly List<byte> Bytes = new();

            private Ticket Agregar(byte[] comando) { Bytes.AddRange(comando); return this; }

            public Ticket Linea(string? texto)
            {
                // Splits the text into pieces of at most ancho characters, each followed by a line
                // feed: 50 characters at width 48 become a 48-character line and a 2-character
                // line. Null or empty text still yields one empty piece, so a blank line is
                // printed.
                foreach (var parte in (texto ?? "").Chunk(ancho).Select(c => new string(c)).DefaultIfEmpty(""))
                {
                    Bytes.AddRange(Cp1252.GetBytes(parte));
                    Bytes.AddRange(EscPosCommands.FeedLine);
                }
                return this;
            }

            public Ticket Centro(string? texto)
            {
                if (string.IsNullOrEmpty(texto)) return this;
                // Alignment is switched back to left after the text, so later lines are
                // unaffected.
                return Agregar(EscPosCommands.AlignCenter).Linea(texto).Agregar(EscPosCommands.AlignLeft);
            }

            /// <summary>
            /// When both parts fit, the left part is padded so the right part ends at the last
            /// column: "TOTAL" and a 7-character amount at width 48 give 41 + 7 = 48 characters.
            /// Otherwise the two parts are joined with one space and Linea wraps the result.
            /// </summary>
            public Ticket Columnas(string izquierda, string derecha) =>
                Linea(izquierda.Length + derecha.Length < ancho ? izquierda.PadRight(ancho - derecha.Length) + derecha : izquierda + " " + derecha);

            public Ticket Separador() => Linea(new string('-', ancho));

            public Ticket Avanzar() => Agregar(EscPosCommands.FeedLine);

            public Ticket Negrita() => Agregar(EscPosCommands.BoldOn);

            public Ticket SinNegrita() => Agregar(EscPosCommands.BoldOff);
        }
    }
}
