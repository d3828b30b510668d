using System.Diagnostics;

using Android.OS;
using Microsoft.Extensions.Logging;

using CommunityToolkit.Maui;

using QuestPDF.Infrastructure;


namespace MauiApp6
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            //QuestPDF，製作報表，社區版，2025年7月起，F版，年營業額＜$100萬，每次營收須揭露版權。
            QuestPDF.Settings.License = LicenseType.Community;
            var builder = MauiApp.CreateBuilder();


            builder.Logging.AddDebug();
        #if DEBUG
                builder.Logging.SetMinimumLevel(LogLevel.Debug);
        #else
                builder.Logging.SetMinimumLevel(LogLevel.Information);
        #endif

            builder.UseMauiCommunityToolkit();

            builder.ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                fonts.AddFont("MaterialIcons.ttf", "MaterialIcons");
                fonts.AddFont("ds_digital.ttf", "LCDFont");
            });

            return builder.Build();
        }
    }
}
