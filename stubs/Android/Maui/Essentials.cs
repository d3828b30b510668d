// Stand-in for the Android implementations of MAUI Essentials (on net10.0 they throw): plain ones installed at start.
using System.Reflection;
using System.Text.Json;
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
    }
}
