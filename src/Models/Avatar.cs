using System;
using SQLite;

namespace MauiApp6.Models
{
    /// <summary>
    /// Keys are supplied by the caller, not autoincremented, so inserting an existing IdAvatar
    /// fails on the primary key.
    /// </summary>
    [Table("Avatares")]
    public class Avatar
    {
        [PrimaryKey]
        public int IdAvatar { get; set; }
     
        public byte[] Imagen { get; set; }

        // Convertidor al vuelo para que XAML lo pueda mostrar en el Image
        [Ignore]
        public ImageSource ImgSource
        {
            get
            {
                // Si no hay datos, retornamos null para que el Image no herede el contexto
                if (Imagen == null || Imagen.Length == 0) return null;

                // FromStream takes a factory, so every load opens a fresh MemoryStream over the
                // same bytes.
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
