namespace MauiApp6.Tests;

public class StartTests
{
    [Fact]
    public void CreateMauiAppBuildsWithItsServices()
    {
        var app = MauiProgram.CreateMauiApp();
        Assert.NotNull(app.Services);
    }
}
