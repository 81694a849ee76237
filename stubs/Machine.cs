// The stand-in machine: one JSON file that describes the Windows machine and what is near it
// (README, "The stand-in machine"). SECONDSCREEN_MACHINE names the file; unset, a copy of
// machine.json in the temp folder is used. Stand-ins read it with Get, write their own changes
// with Set, and hear of every change to a top-level part through Changed, whether a stand-in
// or a person edited the file.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class Machine
    {
        public static string FilePath { get; }

        /// <summary>Raised with the name of each top-level part that changed.</summary>
        public static event EventHandler<string> Changed;

        static readonly object fileLock = new object();
        static readonly FileSystemWatcher watcher;
        static JObject snapshot;

        static Machine()
        {
            FilePath = Environment.GetEnvironmentVariable("SECONDSCREEN_MACHINE");
            if (string.IsNullOrEmpty(FilePath))
            {
                FilePath = Path.Combine(Path.GetTempPath(), "secondscreen-machine-" + System.Diagnostics.Process.GetCurrentProcess().Id + ".json");
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "machine.json"), FilePath, true);
            }

            FilePath = Path.GetFullPath(FilePath);
            snapshot = Load();
            Console.Error.WriteLine("[stand-in] machine file: " + FilePath);

            watcher = new FileSystemWatcher(Path.GetDirectoryName(FilePath), Path.GetFileName(FilePath));
            watcher.Changed += (sender, e) => Check();
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>The value at a JSON path (e.g. "power.screenOffMinutes"), or null.</summary>
        public static JToken Get(string path)
        {
            lock (fileLock)
            {
                return snapshot.SelectToken(path)?.DeepClone();
            }
        }

        public static T Get<T>(string path, T fallback = default(T))
        {
            JToken value = Get(path);
            return value == null || value.Type == JTokenType.Null ? fallback : value.ToObject<T>();
        }

        /// <summary>Writes a value at a path whose parent exists, then raises Changed.</summary>
        public static void Set(string path, object value)
        {
            lock (fileLock)
            {
                JObject machine = Load();
                JToken token = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                JToken target = machine.SelectToken(path);
                if (target != null)
                {
                    target.Replace(token);
                }
                else
                {
                    int dot = path.LastIndexOf('.');
                    JObject parent = dot < 0 ? machine : (JObject)machine.SelectToken(path.Substring(0, dot));
                    parent[path.Substring(dot + 1)] = token;
                }

                File.WriteAllText(FilePath, machine.ToString());
            }

            Check();
        }

        /// <summary>Reads the file again and raises Changed for each top-level part that differs.</summary>
        public static void Check()
        {
            JObject previous;
            JObject current;
            lock (fileLock)
            {
                try
                {
                    current = Load();
                }
                catch (Exception)
                {
                    // A file caught half-written is read again on its next change.
                    return;
                }

                previous = snapshot;
                snapshot = current;
            }

            foreach (var part in current.Properties())
            {
                if (!JToken.DeepEquals(part.Value, previous[part.Name]))
                {
                    Changed?.Invoke(null, part.Name);
                }
            }
        }

        static JObject Load()
        {
            return JObject.Parse(File.ReadAllText(FilePath));
        }
    }
}
