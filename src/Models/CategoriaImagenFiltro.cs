/*
 * Only IsSelected raises PropertyChanged, so a bound chip updates live when it is selected or
 * cleared. Changes to the name, the value or IsOwn after binding are not pushed to the UI.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MauiApp6.Models
{
    /// <summary>
    /// A category chip of the image gallery (not a table).
    /// </summary>
    public class CategoriaImagenFiltro : INotifyPropertyChanged
    {
        public string NombreCategoria { get; set; }

        public string ValorCategoria { get; set; }

        public bool IsOwn { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Setting the same value again raises no event.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, here "IsSelected".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
