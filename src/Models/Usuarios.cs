/*
 * SQLite-net row for a user with name, password, avatar id and a numeric profile, plus unstored
 * display values. PerfilDescripcion treats only 1 as "Administrador"; 0, 2 or any other value
 * reads as "Vendedor". Only IsSelected raises PropertyChanged, so AvatarSource changes reach no
 * listener.
 */
using SQLite;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MauiApp6.Models
{
    [Table("Usuarios")]
    public class Usuarios : INotifyPropertyChanged
    {
        [PrimaryKey, AutoIncrement]
        public int idUsuario { get; set; }

        public string Nombre { get; set; }

        public string Password { get; set; }

        public int idAvatar { get; set; }

        public int Perfil { get; set; } // 0 = Vendedor, 1 = Admin

        [Ignore]
        public ImageSource AvatarSource { get; set; } // La que mostrará la imagen en la lista/login

        [Ignore]
        public string PerfilDescripcion => Perfil == 1 ? "Administrador" : "Vendedor";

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
                    // Notifica a la interfaz que este usuario cambió de estado
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Virtual so subclasses can add work to every notification; CallerMemberName fills in the
        /// calling property's name.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
