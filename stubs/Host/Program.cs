// The host program: does the Android host's part (starts MainApplication, then MainActivity) and no more.
// It shows the current page as text and takes typed touches; `help` lists them.
using MauiApp6.Host;

const string help = """
    tap TEXT|NAME [@ ROW]    tap a button, switch, card, list row, swipe or toolbar item (inside the row showing ROW)
    type TEXT|NAME = TEXT    type into an entry (found by name, placeholder or the label before it)
    enter TEXT|NAME          press return in an entry
    pick TEXT                pick the list row that shows the text
    select NAME = ITEM       choose an item in a picker (a date yyyy-MM-dd in a date picker, named by the date it shows)
    answer BUTTON|TEXT       answer the open alert, action sheet or prompt
    back                     Android's Back key
    weight KG                set the weight on the scale
    plug DEVICE              connect a device: printer [NAME], usb-scale, mary3w, ble-scale, display
    screen                   show the customer's second screen
    map NAME = LAT,LON       tap a point on the map
    photo PATH               the photo file picked next in the phone's gallery (photo alone: none, the pick is cancelled)
    show | help | quit
    """;

var driver = AppDriver.Start();
// --server URL: the back-end address the app's setting points at (the README's start command passes the local replacement).
if (args is ["--server", var server]) driver.Run(() => Microsoft.Maui.Storage.Preferences.Default.Set("UrlServidor", server));
Console.WriteLine(driver.Screen());
// The app may close itself (the reset in Configuración quits it): the host then ends too, without waiting for a touch.
_ = Task.Run(async () => { while (!driver.Application.Finished) await Task.Delay(200); Console.WriteLine("(the app has closed)"); Environment.Exit(0); });
while (Console.ReadLine() is { } line)
{
    var command = line.Trim().Split(' ', 2);
    var argument = command.Length > 1 ? command[1].Trim() : "";
    var (left, right) = argument.Split('=', 2) is [var l, var r] ? (l.Trim(), r.Trim()) : (argument, "");
    try
    {
        switch (command[0].ToLowerInvariant())
        {
            case "tap" when argument.Split('@', 2) is [var target, var row]: driver.Tap(target.Trim(), row.Trim()); break;
            case "tap": driver.Tap(argument); break;
            case "type": driver.Type(left, right); break;
            case "enter": driver.Enter(argument); break;
            case "pick": driver.Pick(argument); break;
            case "select": driver.Select(left, right); break;
            case "answer": driver.Answer(argument); break;
            case "back": driver.Back(); break;
            case "weight": AppDriver.SetWeight(double.Parse(argument, System.Globalization.CultureInfo.InvariantCulture)); break;
            case "map" when right.Split(',') is [var lat, var lon]:
                var map = (Microsoft.Maui.Controls.Maps.Map)driver.Find(left);
                var point = new Location(double.Parse(lat, System.Globalization.CultureInfo.InvariantCulture), double.Parse(lon, System.Globalization.CultureInfo.InvariantCulture));
                driver.Run(() => map.Tap(point)); driver.Settle(); break;
            case "plug": Console.WriteLine(Plug(argument)); continue;
            case "photo": Microsoft.Maui.StandInEssentials.PickedPhoto = argument == "" ? null : Path.GetFullPath(argument); continue;
            case "screen": Console.WriteLine(Microsoft.Maui.StandInDevices.CustomerScreenText() ?? "(nothing shown)"); continue;
            case "show" or "": driver.Settle(); break;
            case "quit" or "exit": return;
            default: Console.WriteLine(help); continue;
        }
    }
    catch (Exception e) { Console.WriteLine("! " + e.Message); }
    if (driver.Application.Finished) return;
    Console.WriteLine(driver.Screen());
}

static string Plug(string device) => device.Split(' ', 2) switch
{
    ["printer"] => "printer writes to " + Microsoft.Maui.StandInDevices.PairPrinter(),
    ["printer", var name] => "printer writes to " + Microsoft.Maui.StandInDevices.PairPrinter(name),
    ["usb-scale"] => "USB scale " + Microsoft.Maui.StandInDevices.PlugUsbScale().VendorId,
    ["mary3w"] => "paired " + Microsoft.Maui.StandInDevices.PairMary3W().Name,
    ["ble-scale"] => "BLE scale on: " + Microsoft.Maui.StandInDevices.SwitchOnBleScale().Name,
    ["display"] => "second display " + Microsoft.Maui.StandInDevices.ConnectSecondDisplay().DisplayId,
    _ => "unknown device",
};
