// Stand-in for the Android implementations of MAUI Essentials (on net10.0 they throw): plain ones installed at start.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui
{
    public static class StandInEssentials
    {
        /// <summary>Where the app's files and preferences live; src/Resources/Raw holds its package files.</summary>
        public static string DataDirectory { get; private set; } = "";

        public static void Install(string dataDirectory)
        {
            DataDirectory = dataDirectory;
            Directory.CreateDirectory(dataDirectory);
            SetInternal(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(dataDirectory, "preferences.json")));
            SetInternal(typeof(FileSystem), "SetCurrent", new StandInFileSystem(dataDirectory));
            SetInternal(typeof(DeviceInfo), "SetCurrent", new StandInDeviceInfo());
            SetInternal(typeof(AppInfo), "SetCurrent", new StandInAppInfo());
            SetInternal(typeof(Launcher), "SetDefault", new StandInLauncher());
            SetInternal(typeof(Share), "SetDefault", new StandInShare());
            SetInternal(typeof(HapticFeedback), "SetDefault", new StandInHaptics());
            SetInternal(typeof(Geolocation), "SetDefault", new StandInGeolocation());
            SetInternal(typeof(MediaPicker), "SetDefault", new StandInMediaPicker());
        }

        /// <summary>What the app opened (Launcher) and shared (Share), in order; also kept in opened.txt and shared.txt.</summary>
        public static List<string> Opened { get; } = new();
        public static List<string> Shared { get; } = new();

        /// <summary>The device's location (settable by the person at the host); null when none is known.</summary>
        public static Location? Location { get; set; } = new Location(19.4326, -99.1332);

        /// <summary>The photo file the person at the host picks next (settable); null when none is set, i.e. the pick is cancelled.</summary>
        public static string? PickedPhoto { get; set; }

        static void Record(List<string> list, string file, string entry)
        {
            lock (list) list.Add(entry);
            File.AppendAllText(Path.Combine(DataDirectory, file), entry + Environment.NewLine);
        }

        static void SetInternal(Type type, string method, object implementation) =>
            type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, new[] { implementation });

        sealed class FilePreferences(string file) : IPreferences
        {
            readonly Dictionary<string, JsonElement> values = File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) ?? new()
                : new();

            static string Key(string key, string? sharedName) => sharedName == null ? key : sharedName + "/" + key;

            public bool ContainsKey(string key, string? sharedName = null) { lock (values) return values.ContainsKey(Key(key, sharedName)); }

            public void Remove(string key, string? sharedName = null) { lock (values) { values.Remove(Key(key, sharedName)); Save(); } }

            public void Clear(string? sharedName = null)
            {
                lock (values)
                {
                    foreach (var k in values.Keys.Where(k => sharedName == null ? !k.Contains('/') : k.StartsWith(sharedName + "/")).ToList())
                        values.Remove(k);
                    Save();
                }
            }

            /// <summary>
            /// Any value JSON can hold is stored and read back here, while MAUI's Preferences
            /// accept only a fixed set of simple types such as string, bool, int, double and
            /// DateTime, and throw NotSupportedException for others.
            /// </summary>
            public void Set<T>(string key, T value, string? sharedName = null)
            {
                lock (values)
                {
                    if (value == null) values.Remove(Key(key, sharedName));
                    else values[Key(key, sharedName)] = JsonSerializer.SerializeToElement(value);
                    Save();
                }
            }

            public T Get<T>(string key, T defaultValue, string? sharedName = null)
            {
                lock (values)
                    return values.TryGetValue(Key(key, sharedName), out var v) ? v.Deserialize<T>()! : defaultValue;
            }

            void Save() => File.WriteAllText(file, JsonSerializer.Serialize(values));
        }

        sealed class StandInFileSystem(string dataDirectory) : IFileSystem
        {
            public string CacheDirectory => Directory.CreateDirectory(Path.Combine(dataDirectory, "cache")).FullName;

            public string AppDataDirectory => dataDirectory;

            static string PackageFile(string filename) => Path.Combine(AppContext.BaseDirectory, "Raw", filename);

            public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(PackageFile(filename)));

            public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(PackageFile(filename)));
        }

        sealed class StandInDeviceInfo : IDeviceInfo
        {
            public string Model => "Stand-in tablet";
            public string Manufacturer => "Stand-in";
            public string Name => Environment.MachineName;
            public string VersionString => "13";
            public Version Version => new(13, 0);
            public DevicePlatform Platform => DevicePlatform.Android;
            public DeviceIdiom Idiom => DeviceIdiom.Tablet;
            public DeviceType DeviceType => DeviceType.Virtual;
        }

        sealed class StandInAppInfo : IAppInfo
        {
            static Version AppVersion => (MauiApplication.Current?.GetType().Assembly.GetName().Version) ?? new Version(1, 0);
            public string PackageName => "com.companyname.mauiapp6";
            public string Name => MauiApplication.Current?.GetType().Assembly.GetName().Name ?? "MauiApp6";
            public string VersionString => AppVersion.ToString(3);
            public Version Version => AppVersion;
            public string BuildString => AppVersion.Major.ToString();
            /// <summary>
            /// Does nothing here, while MAUI on Android opens the app's system settings screen. The
            /// theme below is fixed to Light, whereas MAUI reads the system's theme.
            /// </summary>
            public void ShowSettingsUI() { }
            public AppTheme RequestedTheme => AppTheme.Light;
            public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
            public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
        }

        sealed class StandInLauncher : ILauncher
        {
            /// <summary>
            /// Every URI is reported openable here, and OpenAsync only records it. On Android, MAUI
            /// asks whether some app can handle the URI and starts that app.
            /// </summary>
            public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
            public Task<bool> OpenAsync(Uri uri) { Record(Opened, "opened.txt", uri.ToString()); return Task.FromResult(true); }
            public Task<bool> OpenAsync(OpenFileRequest request) { Record(Opened, "opened.txt", request.File.FullPath); return Task.FromResult(true); }
            public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
        }

        sealed class StandInShare : IShare
        {
            public Task RequestAsync(ShareTextRequest request)
            {
                Record(Shared, "shared.txt", string.Join(" ", new[] { request.Title, request.Subject, request.Text, request.Uri }.Where(t => !string.IsNullOrEmpty(t))));
                return Task.CompletedTask;
            }

            public Task RequestAsync(ShareFileRequest request) { Record(Shared, "shared.txt", request.File.FullPath); return Task.CompletedTask; }

            public Task RequestAsync(ShareMultipleFilesRequest request)
            {
                foreach (var f in request.Files) Record(Shared, "shared.txt", f.FullPath);
                return Task.CompletedTask;
            }
        }

        sealed class StandInMediaPicker : IMediaPicker
        {
            public bool IsCaptureSupported => false;
            public Task<FileResult?> PickPhotoAsync(MediaPickerOptions? options = null) => Task.FromResult(PickedPhoto == null ? null : new FileResult(PickedPhoto));
            public async Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions? options = null) =>
                await PickPhotoAsync(options) is { } photo ? new() { photo } : new();
            public Task<FileResult?> CapturePhotoAsync(MediaPickerOptions? options = null) => throw new FeatureNotSupportedException();
            /// <summary>
            /// Video is not supported in this stub, while MAUI picks videos on Android.
            /// </summary>
            public Task<FileResult?> PickVideoAsync(MediaPickerOptions? options = null) => throw new FeatureNotSupportedException();
            public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions? options = null) => throw new FeatureNotSupportedException();
            public Task<FileResult?> CaptureVideoAsync(MediaPickerOptions? options = null) => throw new FeatureNotSupportedException();
        }

        sealed class StandInHaptics : IHapticFeedback
        {
            public bool IsSupported => true;
            /// <summary>
            /// Does nothing here though IsSupported says true, while MAUI on Android vibrates the
            /// device.
            /// </summary>
            public void Perform(HapticFeedbackType type) { }
        }

        sealed class StandInGeolocation : IGeolocation
        {
            public Task<Location?> GetLastKnownLocationAsync() => Task.FromResult(Location);
            public Task<Location?> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Location);
            public bool IsListeningForeground { get; private set; }
            public bool IsEnabled => Location != null;
            public event EventHandler<GeolocationLocationChangedEventArgs>? LocationChanged;
            public event EventHandler<GeolocationListeningFailedEventArgs>? ListeningFailed { add { } remove { } }
            public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request)
            {
                IsListeningForeground = Location != null;
                // Fires only once, at start, while MAUI raises LocationChanged for each new fix
                // until listening stops. ListeningFailed is never raised here.
                if (Location != null) LocationChanged?.Invoke(this, new GeolocationLocationChangedEventArgs(Location));
                return Task.FromResult(IsListeningForeground);
            }
            public void StopListeningForeground() => IsListeningForeground = false;
        }
    }
}
