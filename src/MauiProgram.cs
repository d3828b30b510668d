using System.Diagnostics;

using Android.OS;
using Microsoft.Extensions.Logging;

using CommunityToolkit.Maui;

using QuestPDF.Infrastructure;

using MauiApp6.Services;
using MauiApp6.ViewModels;
using MauiApp6.Pages.Configuracion;
using MauiApp6.Platforms.Android;


namespace MauiApp6
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            //QuestPDF，製作報表，社區版，2025年7月起，F版，年營業額＜$100萬，每次營收須揭露版權。
            QuestPDF.Settings.License = LicenseType.Community;
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>();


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

            // The same instance App.Database hands out, also after a reset.
            builder.Services.AddTransient(sp => App.Database);
            builder.Services.AddSingleton<IBasculaService, BasculaBleService>();
            builder.Services.AddSingleton<IMary3WService, Mary3WService>();
            builder.Services.AddSingleton<IBasculaCdcService, CdcUsbService>();
            builder.Services.AddSingleton<IBasculaRhinoService, RhinoUsbService>();
            builder.Services.AddSingleton<ICustomerDisplayService, CustomerDisplayService>();
            builder.Services.AddSingleton<IBluetoothService, BluetoothService>();
            builder.Services.AddTransient<ServicioImpresionTickets>();
            builder.Services.AddTransient<ServicioImpresionTickets58mm>();
            builder.Services.AddTransient<VentasPage>();
            builder.Services.AddTransient<ConfiguracionViewModel>();
            builder.Services.AddTransient<ConfiguracionPage>();
            builder.Services.AddTransient<PesoCdc>();
            builder.Services.AddTransient<PesoRhino>();
            return builder.Build();
        }
    }
}
