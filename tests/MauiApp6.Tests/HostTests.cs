using Android.Runtime;
using MauiApp6.Host;

namespace MauiApp6.Tests;

public class HostTests
{
    sealed class TinyApp : Application
    {
        protected override Window CreateWindow(IActivationState? activationState)
        {
            var button = new Button { Text = "Saludar" };
            var home = new ContentPage { Title = "Inicio", Content = new VerticalStackLayout { Children = { new Label { Text = "Hola mundo" }, button } } };
            button.Clicked += async (_, _) =>
            {
                await home.Navigation.PushAsync(new ContentPage { Title = "Segunda", Content = new Label { Text = "Ya llegaste" } });
                if (await home.DisplayAlertAsync("Aviso", "¿Seguir?", "Sí", "No")) home.Title = "Seguido";
            };
            return new Window(new NavigationPage(home));
        }
    }

    sealed class TinyApplication() : MauiApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
    {
        protected override MauiApp CreateMauiApp() => MauiApp.CreateBuilder().UseMauiApp<TinyApp>().Build();
    }

    [Fact]
    public void HostShowsThePageAsTextAndATapReachesTheButton()
    {
        var app = AppDriver.Start(() => new TinyApplication(), () => new MauiAppCompatActivity(), Directory.CreateTempSubdirectory().FullName);
        Assert.Equal("== Inicio ==\nHola mundo\n[Saludar]\n", app.Screen());

        app.Tap("Saludar");
        Assert.Contains("Ya llegaste", app.WaitFor("-- alert: Aviso --"));
        app.Answer("Sí");
        app.Back();
        Assert.StartsWith("== Seguido ==", app.Screen());
    }
}
