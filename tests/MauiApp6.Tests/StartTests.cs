using MauiApp6.Services;
using Microsoft.Extensions.DependencyInjection;

namespace MauiApp6.Tests;

[Collection("Essentials")]
public class StartTests
{
    [Fact]
    public void CreateMauiAppBuildsWithItsServices()
    {
        Microsoft.Maui.StandInEssentials.Install(Directory.CreateTempSubdirectory().FullName);
        var app = MauiProgram.CreateMauiApp();
        Assert.Same(App.Database, app.Services.GetService<DatabaseService>());
        Assert.NotNull(app.Services.GetService<ServicioImpresionTickets58mm>());
        Assert.NotNull(app.Services.GetService<ICustomerDisplayService>());
    }
}
