/*
 * Runs each device service against the devices StandInDevices plugs in: USB scales through
 * RhinoUsbService and CdcUsbService, a BLE scale through BasculaBleService, and the customer
 * screen through CustomerDisplayService. Each test first creates an activity and runs its
 * OnCreate. It then plugs in or switches on a device, sets StandInDevices.Weight and waits for the
 * service's events. USB scales and the display are removed in finally blocks.
 */
using MauiApp6.Platforms.Android;
using MauiApp6.Services;
using Microsoft.Maui;
using Microsoft.Maui.Storage;

namespace MauiApp6.Tests;

/// <summary>Each device through the app's own service and the device stand-in the host plugs in.</summary>
[Collection("Essentials")]
public class DevicesTests
{
    sealed class Tablet : Android.App.Activity { public Tablet() => OnCreate(null); }

    public DevicesTests() => new Tablet();

    /// <summary>
    /// Subscribes before calling start so that an event raised during start is not missed.
    /// TrySetResult keeps only the first value, and continuations run off the raising thread.
    /// WaitAsync throws TimeoutException if no event comes within 5 seconds.
    /// </summary>
    static async Task<T> First<T>(Action<Action<T>> subscribe, Action start)
    {
        var got = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        subscribe(v => got.TrySetResult(v));
        start();
        return await got.Task.WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task RhinoAsksUsbPermissionThenReadsTheWeight()
    {
        var scale = StandInDevices.PlugUsbScale(0x1A86);
        try
        {
            // The weight is negative to show that its sign survives the reading.
            StandInDevices.Weight = -1.25;
            var rhino = new RhinoUsbService();
            var connected = false;
            rhino.OnConexionCambiada += (_, c) => connected = c;
            // Live reading asked for before the port opens ends at once and can be started again.
            rhino.IniciarLecturaContinua();
            await Task.Delay(100);
            // The first connect only asks for USB permission and leaves the port closed. The
            // second opens the port and raises OnConexionCambiada with true.
            rhino.IniciarConexion();
            Assert.False(connected);
            rhino.IniciarConexion();
            Assert.True(connected);
            // A single request and a restarted live reading both report -1.25.
            Assert.Equal(-1.25, await First<double>(h => rhino.OnPesoRecibido += (_, w) => h(w), rhino.SolicitarPeso));
            Assert.Equal(-1.25, await First<double>(h => rhino.OnPesoRecibido += (_, w) => h(w), rhino.IniciarLecturaContinua));
            rhino.DetenerLecturaContinua();
        }
        finally { StandInDevices.Unplug(scale); }
    }

    [Fact]
    public void RhinoReportsMissingScale()
    {
        var errors = new List<string>();
        var rhino = new RhinoUsbService();
        rhino.OnError += (_, e) => errors.Add(e);
        // With nothing plugged in, the error is raised once, before IniciarConexion returns.
        rhino.IniciarConexion();
        Assert.Equal(["No se encontró la báscula físicamente conectada."], errors);
    }

    [Theory]
    [InlineData(0x0483)]
    [InlineData(0x067B)]
    [InlineData(0x0403)]
    [InlineData(0x10C4)]
    [InlineData(0x1A86)]
    public async Task CdcReadsEachChipLiveAndKeepsTheSign(int vendorId)
    {
        // Each vendor id is plugged in turn. Any OnError fails the test, and -0.35 must arrive
        // with its sign.
        var scale = StandInDevices.PlugUsbScale(vendorId);
        IBasculaCdcService cdc = new CdcUsbService();
        try
        {
            StandInDevices.Weight = -0.35;
            cdc.OnError += (_, e) => Assert.Fail(e);
            // Live reading asked for before the port opens ends at once and can be started again.
            cdc.IniciarLecturaContinua();
            await Task.Delay(100);
            cdc.IniciarConexion();
            cdc.IniciarConexion();
            Assert.Equal(-0.35, await First<double>(h => cdc.OnPesoRecibido += (_, w) => h(w), cdc.IniciarLecturaContinua));
        }
        finally { cdc.DetenerLecturaContinua(); StandInDevices.Unplug(scale); }
    }

    [Fact]
    public async Task BleScaleReportsKilosThenZeroWhenSwitchedOff()
    {
        var scale = StandInDevices.SwitchOnBleScale("KUNHONG KH-01");
        var ble = new BasculaBleService();
        StandInDevices.Weight = 3.2;
        var kilos = new TaskCompletionSource<decimal>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Subscribing before connecting catches the first reading. The device is found by the
        // first word of its name, and 3.2 arrives as decimal kilos.
        ble.PesoRecibido += (_, kg) => kilos.TrySetResult(kg);
        await ble.ConectarAsync("KUNHONG");
        Assert.True(ble.EstaConectada);
        Assert.Equal(3.2m, await kilos.Task.WaitAsync(TimeSpan.FromSeconds(5)));

        var states = new List<string>();
        ble.EstadoCambiado += (_, s) => states.Add(s);
        // Switching off raises exactly one state message and clears EstaConectada before SwitchOff
        // returns.
        StandInDevices.SwitchOff(scale);
        Assert.Equal(["Error: Báscula apagada o fuera de rango."], states);
        Assert.False(ble.EstaConectada);
    }

    [Fact]
    public void CustomerScreenShowsTheTotalOnlyWithBothSwitches()
    {
        StandInEssentials.Install(Directory.CreateTempSubdirectory().FullName);
        var display = StandInDevices.ConnectSecondDisplay();
        try
        {
            // The customer screen is drawn on the main thread, as on Android.
            var main = MainLooper.Current;
            ICustomerDisplayService screen = new CustomerDisplayService();
            Assert.True(screen.IsSecondaryDisplayAvailable);
            // With only ActivarPantallaSecundaria on, the screen stays blank; PantallaSecundaria
            // must be on as well.
            Preferences.Default.Set("ActivarPantallaSecundaria", true);
            main.Run(() => screen.ActualizarTotal(1234.5m, 3));
            Assert.Null(StandInDevices.CustomerScreenText());

            Preferences.Default.Set("PantallaSecundaria", true);
            Preferences.Default.Set("TicketTitulo", "Frutas Lupita");
            main.Run(() => screen.ActualizarTotal(1234.5m, 3));
            // The ticket title is upper-cased above the total, which is shown as $1,234.50
            // together with the article count.
            Assert.Equal("FRUTAS LUPITA\nTOTAL A PAGAR\n$1,234.50\n3 artículos\nPowered by", StandInDevices.CustomerScreenText());
            // Paying 1300 against 1234.5 leaves 65.50 in change.
            main.Run(() => screen.MostrarCobroExitoso(1234.5m, 1300m, 65.5m));
            Assert.Contains("Su Cambio: $65.50", StandInDevices.CustomerScreenText());
        }
        finally { StandInDevices.DisconnectDisplay(display); }
    }
}
