/*
 * Lets the user pick a point on a map and closes with a (latitude, longitude) tuple, or null if
 * they cancel or nothing was picked. When the popup opens, the map is centred on the coordinates
 * passed to the constructor. Without them, it uses the device location after checking or
 * requesting permission, and otherwise fixed fallback coordinates. Map taps go through UpdatePin,
 * which stores the pair, moves the single pin and enables confirm.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.ApplicationModel;
using System;

namespace MauiApp6;

public partial class MapaPopup : Popup
{
    private Pin _selectedPin;
    /// <summary>
    /// Holds the current selection, written by the constructor and UpdatePin and read on confirm.
    /// </summary>
    private double? _latitude;
    private double? _longitude;

    public MapaPopup(double? initialLat = null, double? initialLng = null)
    {
        InitializeComponent();
        
        // Only a complete pair is kept; a lone value is dropped and the device location is used.
        if (initialLat.HasValue && initialLng.HasValue)
        {
            _latitude = initialLat;
            _longitude = initialLng;
        }
    }

    private async void OnPopupOpened(object sender, EventArgs e)
    {
        LoadingLayout.IsVisible = true;
        
        try
        {
            Location location = null;
            if (_latitude.HasValue && _longitude.HasValue)
            {
                // Si vienen coordenadas iniciales (ej: editando un cliente)
                location = new Location(_latitude.Value, _longitude.Value);
            }
            else
            {
                // Intentar traer ubicación actual
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                // Request only when not already granted; if still refused, location stays null and
                // the fallback applies.
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }
                
                if (status == PermissionStatus.Granted)
                {
                    // Medium accuracy with a 5-second timeout; failures land in the catch below.
                    location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(5)));
                }
            }

            // Punto por defecto si no se obtuvo ubicación
            if (location == null)
            {
                location = new Location(19.4326, -99.1332);
            }

            // Zoom a la ubicación
            var mapSpan = MapSpan.FromCenterAndRadius(location, Distance.FromKilometers(1));
            MapControl.MoveToRegion(mapSpan);
            
            // Only preset coordinates get a pin; a device location just centres the map, so
            // confirming returns null until the user taps.
            if (_latitude.HasValue && _longitude.HasValue)
            {
                UpdatePin(location);
            }
        }
        catch (Exception)
        {
            // Si el mapa no puede cargar por permisos, usar vista por defecto
            var defaultLocation = new Location(19.4326, -99.1332);
            // Any exception ends here: fallback view with a 1.5 km radius and no pin.
            MapControl.MoveToRegion(MapSpan.FromCenterAndRadius(defaultLocation, Distance.FromKilometers(1.5)));
        }
        finally
        {
            LoadingLayout.IsVisible = false;
        }
    }

    private void OnMapClicked(object sender, MapClickedEventArgs e)
    {
        UpdatePin(e.Location);
    }

    private void UpdatePin(Location location)
    {
        if (location == null) return;

        _latitude = location.Latitude;
        _longitude = location.Longitude;

        if (_selectedPin == null)
        {
            _selectedPin = new Pin
            {
                Label = "Ubicación seleccionada",
                Type = PinType.Place
            };
        }

        _selectedPin.Location = location;
        
        // Clearing before adding keeps exactly one pin on the map.
        MapControl.Pins.Clear();
        MapControl.Pins.Add(_selectedPin);

        // F5 shows five decimals, e.g. 19.4326 appears as 19.43260.
        LblCoordinates.Text = $"Lat: {location.Latitude:F5}, Lng: {location.Longitude:F5}";
        BtnConfirmar.IsEnabled = true;
    }

    private void OnCancelarClicked(object sender, EventArgs e)
    {
        Close(null);
    }

    private void OnConfirmarClicked(object sender, EventArgs e)
    {
        if (_latitude.HasValue && _longitude.HasValue)
        {
            Close((_latitude.Value, _longitude.Value));
        }
        else
        {
            Close(null);
        }
    }
}
