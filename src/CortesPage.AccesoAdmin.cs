/*
 * Gates admin actions on this page: users who are not limited pass straight through, while limited
 * users must get a true result back from an admin password popup.
 */
namespace MauiApp6
{
    using global::System.Threading.Tasks;
    using global::Microsoft.Maui.Controls;
    using global::CommunityToolkit.Maui.Views;

    public partial class CortesPage : ContentPage
    {
        private async Task<bool> ValidarAccesoAdminAsync()
        {
            if (!App.EsUsuarioLimitado())
            {
                return true;
            }

            var passwordAdminPopup = new PasswordAdminPopup();
            object resultado = await this.ShowPopupAsync(passwordAdminPopup);

            // Any result that is not boolean true, including null, counts as denied.
            return resultado is bool autorizado && autorizado;
        }
    }
}
