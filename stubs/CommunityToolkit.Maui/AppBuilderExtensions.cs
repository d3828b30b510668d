// Stand-in for CommunityToolkit.Maui (not served here): only the members the app calls.
namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
}
