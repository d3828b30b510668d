/*
 * Stores inventory image bytes with SQLite-net and exposes two unstored values for display.
 * ImgSource is built once from the bytes and cached in a private field for the object's lifetime.
 * CategoriaMostrar compares Categoria with two strings read from Preferences and with a fixed list
 * of global names to choose between showing the category itself or "PROPIAS".
 */
using System;
using System.Linq;
using SQLite;
using Microsoft.Maui.Graphics;


namespace MauiApp6.Models
{
    [Table("ImagenesInventario")]
    public class ImagenesInventario
    {
        /// <summary>
        /// Filled on the first ImgSource read that finds bytes; later reads return it even if
        /// DatosImagen is reassigned.
        /// </summary>
        private ImageSource _imgSource;

        [PrimaryKey]
        public int IdImagen { get; set; }

        public byte[] DatosImagen { get; set; }

        public string? Descripcion { get; set; }

        public string? Categoria { get; set; }


        [Ignore]
        public ImageSource ImgSource
        {
            get
            {
                // Evita repintado infinito (scroll)
                if (_imgSource != null)
                    return _imgSource;

                // Nothing is cached for null or empty bytes, so data assigned later is still
                // picked up.
                if (DatosImagen == null || DatosImagen.Length == 0)
                    return null;

                try
                {
                    _imgSource = ImageSource.FromStream(() =>
                        new System.IO.MemoryStream(DatosImagen));

                    return _imgSource;
                }
                catch
                {
                    return null;
                }
            }
        }

        [Ignore]
        public string CategoriaMostrar
        {
            get
            {
                if (string.IsNullOrEmpty(Categoria))
                    return "";

                string empresa = Microsoft.Maui.Storage.Preferences.Default.Get("EMPRESA", "") ?? "";
                string claveEmpresa = Microsoft.Maui.Storage.Preferences.Default.Get("ClaveEmpresa", "") ?? "";

                empresa = empresa.Trim();
                claveEmpresa = claveEmpresa.Trim();

                // A category counts as own when it matches the stored company name or company key,
                // ignoring case, after trimming those two values; an empty stored value never
                // matches.
                bool esPropia =
                    (!string.IsNullOrEmpty(empresa) && string.Equals(Categoria, empresa, StringComparison.OrdinalIgnoreCase)) ||
                    (!string.IsNullOrEmpty(claveEmpresa) && string.Equals(Categoria, claveEmpresa, StringComparison.OrdinalIgnoreCase));

                if (!esPropia)
                {
                    var lineasGlobales = new[]
                    {
                        "ABARROTES",
                        "BAR",
                        "BARBERIAS",
                        "BASICOS",
                        "HELADOS",
                        "JARCIERIAS",
                        "RESTAURANT",
                        "USUARIOS"
                    };

                    // Categories outside the fixed list also count as own; e.g. "Bar" uppercases
                    // to "BAR" and is shown as is, while "Panaderia" becomes "PROPIAS".
                    if (!lineasGlobales.Contains(Categoria.ToUpperInvariant()))
                        esPropia = true;
                }

                return esPropia ? "PROPIAS" : Categoria;
            }
        }


    }
}
