namespace MauiApp6
{
    using global::System.Threading.Tasks;
    using global::Microsoft.Maui.Controls;
    using global::CommunityToolkit.Maui.Views;

    public partial class CortesPage : global::Microsoft.Maui.Controls.ContentPage
    {
        private async Task<bool> ValidarAccesoAdminAsync()
        {
            // Unrestricted users skip the popup entirely.
            if (!global::MauiApp6.App.EsUsuarioLimitado())
            {
                return true;
            }

            global::MauiApp6.PasswordAdminPopup passwordAdminPopup = new global::MauiApp6.PasswordAdminPopup();
            object resultado = await this.ShowPopupAsync<global::MauiApp6.PasswordAdminPopup>(passwordAdminPopup, default(global::System.Threading.CancellationToken));

            // Access is granted only when the popup result is a boxed true; null from a dismissed
            // popup, false, or any non-bool result all deny.
            return resultado is bool autorizado && autorizado;
        }
    }
}
