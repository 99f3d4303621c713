/*
 * Keeps a lazily loaded map from prefab name to a serialized decor profile, read from a text file
 * of prefab=value lines. EnsureLoaded runs before every TryGet and Set. The first load tries the
 * file beside the plugin assembly, then the same file in three sibling plugin folders. Set
 * rewrites the whole map into the file beside the assembly after each change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ValheimArmory
{
    // Reads and writes per-prefab decor profiles kept in decor_defaults.txt
    // (one "prefab=serialized" entry per line).
    internal static class DecorDefaults
    {
        /// <summary>
        /// Null until loaded, and set back to null when loading throws. While it is null, TryGet
        /// finds nothing, Set writes nothing, and the next call tries to load again.
        /// </summary>
        private static Dictionary<string, string> _map;
        private static string FilePath => Path.Combine(Path.GetDirectoryName(typeof(CustomiserPlugin).Assembly.Location) ?? ".", "decor_defaults.txt");

        private static void EnsureLoaded()
        {
            if (_map != null) return;
            _map = new Dictionary<string, string>();
            try
            {
                string dir = Path.GetDirectoryName(FilePath);
                string path = FilePath;
                if (!File.Exists(path))
                    path = Path.Combine(dir, "..", "RenvitroArmory", "decor_defaults.txt");
                if (!File.Exists(path))
                    path = Path.Combine(dir, "..", "RenvitroSaga", "decor_defaults.txt");
                if (!File.Exists(path))
                    path = Path.Combine(dir, "..", "ValheimRPG", "decor_defaults.txt");
                if (File.Exists(path))
                    foreach (string line in File.ReadAllLines(path))
                    {
                        // Only the first '=' splits a line, so values may contain '='. Lines with
                        // no '=', or starting with one, are skipped, and a repeated prefab keeps
                        // its last value.
                        int i = line.IndexOf('=');
                        if (i > 0) _map[line.Substring(0, i)] = line.Substring(i + 1);
                    }
            }
            catch (Exception e) { _map = null; CustomiserPlugin.Log?.LogWarning("[DecorDefaults] load failed: " + e.Message); }
        }

        public static bool TryGet(string prefab, out string serialized)
        {
            EnsureLoaded();
            serialized = null;
            return _map != null && _map.TryGetValue(prefab, out serialized);
        }

        public static void Set(string prefab, string serialized)
        {
            EnsureLoaded();
            // A file that could not be read is not written over.
            if (_map == null) return;
            // A null or empty profile deletes the entry instead of storing it.
            if (string.IsNullOrEmpty(serialized)) _map.Remove(prefab);
            else _map[prefab] = serialized;
            try
            {
                var sb = new StringBuilder();
                foreach (var kv in _map) sb.Append(kv.Key).Append('=').Append(kv.Value).Append('\n');
                File.WriteAllText(FilePath, sb.ToString());
            }
            catch (Exception e) { CustomiserPlugin.Log?.LogWarning("[DecorDefaults] save failed: " + e.Message); }
        }
    }
}
