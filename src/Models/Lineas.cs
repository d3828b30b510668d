/*
 * SQLite-net row for a line with an ordering number and Base64 image text, plus unstored UI state.
 * ImgSource and IsSelected are not persisted. Only IsSelected raises PropertyChanged, and only
 * when its value really changes.
 */
using SQLite;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;

namespace MauiApp6.Models
{
    public class Lineas : INotifyPropertyChanged
    {
        [PrimaryKey]
        public int IdLinea { get; set; }

        public string NombreLinea { get; set; }

        public int Orden { get; set; }

        // Este es el que necesita el Image del Picker
        public string ImagenBase64 { get; set; }

        public bool Sincronizado { get; set; } = true;

        public int? IdImagenLinea { get; set; }

        /// <summary>
        /// Plain auto-property, so a later assignment raises no notification and is not pushed to
        /// views already bound to it.
        /// </summary>
        [Ignore]
        public ImageSource ImgSource { get; set; }

        private bool _isSelected;
        [Ignore]
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
