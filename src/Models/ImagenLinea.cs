/*
 * Stores raw image bytes in ImagenesLineas and exposes an unstored ImageSource. Each read builds a
 * new source whose factory opens a fresh MemoryStream over the bytes, and null or empty bytes
 * yield null.
 */
using SQLite;

namespace MauiApp6.Models
{
    [Table("ImagenesLineas")]
    public class ImagenLinea
    {
        [PrimaryKey]
        public int IdImagenLinea { get; set; }

        public byte[] DatosImagen { get; set; }

        public string Descripcion { get; set; }

        [Ignore]
        public ImageSource ImgSource
        {
            get
            {
                if (DatosImagen == null || DatosImagen.Length == 0) return null;
                try { return ImageSource.FromStream(() => new System.IO.MemoryStream(DatosImagen)); }
                catch { return null; }
            }
        }
    }
}
