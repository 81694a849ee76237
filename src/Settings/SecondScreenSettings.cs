/*
 * Each property uses its own name as its JSON key through CallerMemberName. Get and Set load the
 * whole file and read or replace that key, and Set rewrites the file at once. One lock covers all
 * file access, so read-modify-write steps in this process cannot interleave. The list helpers add
 * an id only when it is absent.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using Windows.Storage;

namespace Quavilor.SecondScreen.Settings
{
    /// <summary>
    /// The app's settings, kept between runs in settings.json in the app's local folder, which the
    /// UI app shares. Each read goes to the file, so a value the UI app wrote is seen at once.
    /// </summary>
    public static class SecondScreenSettings
    {
        static readonly string SettingsPath = Path.Combine(ApplicationData.Current.LocalFolder.Path, "settings.json");
        static readonly object settingsLock = new object();

        /// <summary>
        /// A key missing from the file or holding JSON null reads as the type's default: false, 0
        /// or null.
        /// </summary>
        public static bool SignedInStatus { get => Get<bool>(); set => Set(value); }
        public static string LocalDeviceName { get => Get<string>(); set => Set(value); }
        public static bool IsLoopbackDriverInstalled { get => Get<bool>(); set => Set(value); }
        public static string LastConnectedDeviceId { get => Get<string>(); set => Set(value); }
        public static string LastConnectedMcfDeviceId { get => Get<string>(); set => Set(value); }
        public static bool IsUsbEnabled { get => Get<bool>(); set => Set(value); }
        public static bool IsRotationEnabled { get => Get<bool>(); set => Set(value); }
        public static int LocalBluetoothLmpVersion { get => Get<int>(); set => Set(value); }
        public static int ConnectionWithoutQuavilorAccountCount { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// Each read returns a fresh list parsed from the file, so adding to it saves nothing;
        /// callers use the Set...DeviceId methods instead.
        /// </summary>
        public static List<string> DefaultSettingsSetDeviceIds => Get<List<string>>() ?? new List<string>();
        public static List<string> ConnectedDeviceIds => Get<List<string>>() ?? new List<string>();

        public static void SetDefaultSettingsSetDeviceId(string id)
        {
            // nameof gives the same key that the property reads through CallerMemberName.
            AddId(nameof(DefaultSettingsSetDeviceIds), id);
        }

        public static void SetConnectedDeviceId(string id)
        {
            AddId(nameof(ConnectedDeviceIds), id);
        }

        static void AddId(string key, string id)
        {
            lock (settingsLock)
            {
                // Get and Set take the same lock again on this thread, which Monitor allows, so
                // the read, check and write form one step.
                var ids = Get<List<string>>(key) ?? new List<string>();
                // A duplicate id is skipped, so each id appears at most once and the file is not
                // rewritten for it.
                if (!ids.Contains(id))
                {
                    ids.Add(id);
                    Set(ids, key);
                }
            }
        }

        static T Get<T>([System.Runtime.CompilerServices.CallerMemberName] string key = "")
        {
            lock (settingsLock)
            {
                JToken value = Load()[key];
                // A JSON null is treated like a missing key and gives default(T).
                return value == null || value.Type == JTokenType.Null ? default(T) : value.ToObject<T>();
            }
        }

        static void Set(object value, [System.Runtime.CompilerServices.CallerMemberName] string key = "")
        {
            lock (settingsLock)
            {
                JObject settings = Load();
                // Null is stored as an explicit JSON null; the key is kept, not removed.
                settings[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                // The whole file is rewritten on each Set, not just the changed key.
                File.WriteAllText(SettingsPath, settings.ToString());
            }
        }

        static JObject Load()
        {
            // A missing file reads as empty, so every property starts at its default; a file that
            // is not valid JSON makes JObject.Parse throw.
            return File.Exists(SettingsPath) ? JObject.Parse(File.ReadAllText(SettingsPath)) : new JObject();
        }
    }
}
