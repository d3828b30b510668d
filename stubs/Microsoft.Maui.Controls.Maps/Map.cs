// Stand-in for Microsoft.Maui.Controls.Maps (not served here): Map, Pin and the map geometry, only the members MapaPopup calls.
// The map draws nothing: it keeps its region and pins, and the host taps it at a place with Tap.
using System.Collections.ObjectModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Maps;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui/maps", "Microsoft.Maui.Controls.Maps")]

namespace Microsoft.Maui.Controls.Maps
{
    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public class Pin : Element
    {
        public string Label { get; set; } = "";
        public PinType Type { get; set; }
        public Location Location { get; set; } = new();
    }

    public class MapClickedEventArgs(Location location) : EventArgs
    {
        public Location Location { get; } = location;
    }

    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public bool IsShowingUser { get => (bool)GetValue(IsShowingUserProperty); set => SetValue(IsShowingUserProperty, value); }
        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public MapSpan? VisibleRegion { get; private set; }

        public event EventHandler<MapClickedEventArgs>? MapClicked;

        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;

        // A touch on the map at this place (the host's tap).
        public void Tap(Location location) => MapClicked?.Invoke(this, new MapClickedEventArgs(location));
    }
}

namespace Microsoft.Maui.Maps
{
    public readonly struct Distance
    {
        Distance(double meters) => Meters = meters;

        public double Meters { get; }
        public double Kilometers => Meters / 1000;

        public static Distance FromKilometers(double kilometers) => new(kilometers * 1000);
    }

    public class MapSpan
    {
        const double EarthRadiusKm = 6371;

        public MapSpan(Location center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Location Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        // The span that reaches radius away from center on every side.
        public static MapSpan FromCenterAndRadius(Location center, Distance radius)
        {
            double latitude = 2 * radius.Kilometers / EarthRadiusKm * 180 / Math.PI;
            double longitude = latitude / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-6);
            return new MapSpan(center, latitude, Math.Min(longitude, 360));
        }
    }
}
