using CommunityToolkit.Maui.Views;

namespace MauiApp6;

public partial class PasswordAdminPopup : Popup
{
    /// <summary>
    /// Closes with true only when access is granted and with false on cancel. A failed attempt
    /// leaves the popup open, so the caller gets no result until one of those happens.
    /// </summary>
    public PasswordAdminPopup()
    {
        InitializeComponent();

        // Enfocar el campo automáticamente al abrirse con un breve retraso
        Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(150), () =>
        {
            txtPassword?.Focus();
        });
    }

    private async void OnAceptarClicked(object sender, EventArgs e)
    {
        await ValidarPassword(); 
    }

    private async void OnPasswordCompleted(object sender, EventArgs e)
    {
        await ValidarPassword(); 
    }

    private async Task ValidarPassword()
    {
        // Both sides are trimmed before comparing, so surrounding spaces never matter. The
        // comparison is still case-sensitive.
        string password = txtPassword.Text?.Trim() ?? string.Empty;

        // Validar si el campo está vacío
        if (string.IsNullOrEmpty(password))
        {
            lblError.Text = "Por favor ingrese la contraseña.";
            lblError.IsVisible = true;
            return;
        }

        try
        {
            // Consultar los usuarios registrados desde la base de datos
            var listaUsuarios = await App.Database.GetUsuariosAsync();

            // Obtener la lista completa de usuarios y filtrar solo los administradores (Perfil == 1)
            var administradores = listaUsuarios.Where(u => u.Perfil == 1).ToList();

            // Si no hay usuarios ni administradores en la base de datos, desbloquear el acceso (estado inicial de configuración)
            if (listaUsuarios == null || listaUsuarios.Count == 0 || administradores.Count == 0)
            {
                Close(true);
                return;
            }

            // Validar si existe coincidencia de la contraseña escrita
            bool passwordCorrecta = administradores.Any(a => !string.IsNullOrEmpty(a.Password) && a.Password.Trim() == password);

            if (passwordCorrecta)
            {
                Close(true);
            }
            else
            {
                // Si la contraseña no coincide, mostrar el error y limpiar el campo
                lblError.Text = "Contraseña de Administrador incorrecta.";
                lblError.IsVisible = true;

                txtPassword.Text = string.Empty; // Limpiamos el campo
                txtPassword.Focus();             // Retornamos el enfoque
            }
        }
        catch (Exception ex)
        {
            // On a query failure the popup stays open and the typed text is kept, so the user can
            // retry.
            lblError.Text = $"Error de validación: {ex.Message}";
            lblError.IsVisible = true;
        }
    }

    private void OnCancelarClicked(object sender, EventArgs e)
    {
        Close(false);
    }
}
