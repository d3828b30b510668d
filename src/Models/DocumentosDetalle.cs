/*
 * SQLite-net row for one detail line of a document, indexed by idDocumento, that also raises
 * change notifications for bound UI. Every setter goes through SetProperty, which stores and
 * notifies only when the value differs. Setting Cantidad or Costo recomputes TotalCosto, whose own
 * setter then raises its notification too.
 */
using SQLite;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MauiApp6.Models
{
    [Table("DocumentosDetalle")]
    public class DocumentosDetalle : INotifyPropertyChanged
    {
        private int _idDetalle;
        private int _idDocumento;
        private int _idInventario;
        private string _descripcion;
        private decimal _cantidad;
        private decimal _costo;
        private decimal _totalCosto;

        [PrimaryKey, AutoIncrement]
        public int idDetalle
        {
            get => _idDetalle;
            set => SetProperty(ref _idDetalle, value);
        }

        [Indexed, NotNull]
        public int idDocumento
        {
            get => _idDocumento;
            set => SetProperty(ref _idDocumento, value);
        }

        [NotNull]
        public int idInventario
        {
            get => _idInventario;
            set => SetProperty(ref _idInventario, value);
        }

        [NotNull]
        public string Descripcion
        {
            get => _descripcion;
            set => SetProperty(ref _descripcion, value);
        }

        [NotNull]
        public decimal Cantidad
        {
            get => _cantidad;
            set
            {
                // TotalCosto is recomputed only when the quantity actually changed; e.g. Cantidad
                // 3 with Costo 2.50 gives 7.50.
                if (SetProperty(ref _cantidad, value))
                    TotalCosto = _cantidad * _costo;
            }
        }

        [NotNull]
        public decimal Costo
        {
            get => _costo;
            set
            {
                if (SetProperty(ref _costo, value))
                    TotalCosto = _cantidad * _costo;
            }
        }

        /// <summary>
        /// Stored column that is also publicly settable, so a direct assignment can differ from
        /// Cantidad times Costo until either of those changes again.
        /// </summary>
        [NotNull]
        public decimal TotalCosto
        {
            get => _totalCosto;
            set => SetProperty(ref _totalCosto, value);
        }

        // -------------------------
        // INotifyPropertyChanged
        // -------------------------
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Equals handles null on either side, so assigning null over null raises nothing; the
            // bool result lets setters chain dependent updates.
            if (Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        #endregion
    }
}
