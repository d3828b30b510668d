using MauiApp6.Models;

namespace MauiApp6;

/// <summary>
/// Inicio de sesión cuando los perfiles están habilitados: elegir usuario, escribir su contraseña.
/// </summary>
public partial class SeleccionUsuarioPage : ContentPage
{
    private Usuarios _seleccionado;

    public SeleccionUsuarioPage()
    {
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        CvUsuarios.ItemsSource = await App.Database.GetUsuariosAsync();
    }

    private void OnUsuarioSeleccionado(object sender, SelectionChangedEventArgs e)
    {
        if (_seleccionado != null) _seleccionado.IsSelected = false;
        _seleccionado = e.CurrentSelection.FirstOrDefault() as Usuarios;
        if (_seleccionado != null) _seleccionado.IsSelected = true;
        LblUsuario.Text = _seleccionado?.Nombre;
        LblError.IsVisible = false;
    }

    private async void OnEntrarClicked(object sender, EventArgs e)
    {
        if (_seleccionado == null)
        {
            LblError.Text = "Selecciona un usuario.";
            LblError.IsVisible = true;
            return;
        }

        if ((_seleccionado.Password ?? string.Empty).Trim() != (EntPassword.Text ?? string.Empty).Trim())
        {
            LblError.Text = "Contraseña incorrecta.";
            LblError.IsVisible = true;
            EntPassword.Text = string.Empty;
            return;
        }

        // Usuarios.Perfil: 1 = Administrador, otro = Vendedor; App.EsUsuarioLimitado lee 0 = Administrador, 2 = Limitado.
        Preferences.Default.Set("UsuarioLogeado_Perfil", _seleccionado.Perfil == 1 ? 0 : 2);
        Preferences.Default.Set("nombre_empleado_activo", _seleccionado.Nombre);
        Application.Current.MainPage = new NavigationPage(new MainPage());
    }
}
