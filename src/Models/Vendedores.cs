using System;
using SQLite;

namespace MauiApp6.Models
{
    // Esquema SQLite — sin campo Status.
    public class Vendedores
    {
        /// <summary>
        /// Not autoincremented; the caller supplies Id, and a duplicate fails on the primary key.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        public string Vendedor { get; set; }

        public double Comision { get; set; }

        public byte[] Imagen { get; set; }

        // Convertidor al vuelo para que XAML lo pueda mostrar en el Image
        [Ignore]
        public ImageSource ImgSource
        {
            get
            {
                // Si no hay datos, retornamos null para que el Image no herede el contexto
                if (Imagen == null || Imagen.Length == 0) return null;

                // The factory opens a new stream on every load, so the bytes can be read again.
                try
                {
                    // NUNCA usar FromBinding o Base64 aquí para evitar el FormatException
                    return ImageSource.FromStream(() => new System.IO.MemoryStream(Imagen));
                }
                catch
                {
                    return null; // Si los bytes están dañados, no mostrar nada
                }
            }
        }
    }
}
