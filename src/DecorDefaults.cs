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
        private static Dictionary<string, string> _map;
        private static string FilePath => Path.Combine(Path.GetDirectoryName(typeof(CustomiserPlugin).Assembly.Location) ?? ".", "decor_defaults.txt");

        private static void EnsureLoaded()
        {
            if (_map != null) return;
            _map = new Dictionary<string, string>();
            try
            {
                string dir0 = Path.GetDirectoryName(FilePath);
                string dir = FilePath;
                if (!File.Exists(dir))
                    dir = Path.Combine(dir0, "..", "RenvitroArmory", "decor_defaults.txt");
                if (!File.Exists(dir))
                    dir = Path.Combine(dir0, "..", "RenvitroSaga", "decor_defaults.txt");
                if (!File.Exists(dir))
                    dir = Path.Combine(dir0, "..", "ValheimRPG", "decor_defaults.txt");
                if (File.Exists(dir))
                    foreach (string line in File.ReadAllLines(dir))
                    {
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
