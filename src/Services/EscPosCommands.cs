/*
 * Fixed ESC/POS byte sequences that ServicioImpresionTickets copies into each print job: reset and
 * code page at the start, alignment and bold inside the text, and line feeds and the cut at the
 * end.
 */
namespace MauiApp6.Services
{
    /// <summary>
    /// ESC/POS command bytes sent to the ticket printer.
    /// </summary>
    public static class EscPosCommands
    {
        public static readonly byte[] Initialize = { 0x1B, 0x40 };
        public static readonly byte[] SelectCodePage1252 = { 0x1B, 0x74, 0x10 };
        public static readonly byte[] OpenCashDrawer = { 0x1B, 0x70, 0x00, 0x19, 0xFA };
        public static readonly byte[] FeedLine = { 0x0A };
        public static readonly byte[] AlignLeft = { 0x1B, 0x61, 0x00 };
        public static readonly byte[] AlignCenter = { 0x1B, 0x61, 0x01 };
        public static readonly byte[] BoldOn = { 0x1B, 0x45, 0x01 };
        public static readonly byte[] BoldOff = { 0x1B, 0x45, 0x00 };
        public static readonly byte[] Cut = { 0x1D, 0x56, 0x42, 0x00 };
    }
}
