// Stand-in settings for the engine stand-in's services (paths, host map); not a Unity type.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class StandInSettings
    {
        const string DefaultHostMap = "game-server.example=127.0.0.1:5080,files.example=127.0.0.1:5080";

        static string s_PersistentDataPath;
        static string s_ResourcesPath;
        static string s_DataPath;
        static Dictionary<string, string> s_HostMap;

        public static string PersistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
                    s_PersistentDataPath = Path.GetFullPath(!string.IsNullOrEmpty(env) ? env : Path.Combine(Directory.GetCurrentDirectory(), "persistent"));
                }
                return s_PersistentDataPath;
            }
            set { s_PersistentDataPath = value == null ? null : Path.GetFullPath(value); }
        }

        public static string ResourcesPath
        {
            get
            {
                if (s_ResourcesPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH");
                    s_ResourcesPath = Path.GetFullPath(!string.IsNullOrEmpty(env) ? env : Path.Combine(AppContext.BaseDirectory, "Resources"));
                }
                return s_ResourcesPath;
            }
            set { s_ResourcesPath = value == null ? null : Path.GetFullPath(value); }
        }

        // Application.dataPath; default env GAME_DATA_PATH, else the program's folder.
        public static string DataPath
        {
            get
            {
                if (s_DataPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                    // Unity's Application.dataPath in a Windows player is the executable's _Data
                    // folder beside the program, not the program's folder itself.
                    s_DataPath = Path.GetFullPath(!string.IsNullOrEmpty(env) ? env : AppContext.BaseDirectory);
                }
                return s_DataPath;
            }
            // Unlike Unity's read-only Application.dataPath, this can be set; setting null clears
            // it, so the next read works out the default again from the environment.
            set { s_DataPath = value == null ? null : Path.GetFullPath(value); }
        }

        // host name -> "127.0.0.1:port"; only hosts mapped here (to this machine) or loopback hosts are contacted by WWW.
        public static Dictionary<string, string> HostMap
        {
            get
            {
                if (s_HostMap == null)
                {
                    string env = Environment.GetEnvironmentVariable("GAME_HOST_MAP");
                    s_HostMap = ParseHostMap(env != null ? env : DefaultHostMap);
                }
                return s_HostMap;
            }
            set { s_HostMap = value; }
        }

        // Debug.isDebugBuild; default env GAME_DEBUG_BUILD ("1"/"true"), else false (a release player).
        public static bool IsDebugBuild { get; set; } = ReadBool("GAME_DEBUG_BUILD");

        public static Dictionary<string, string> ParseHostMap(string text)
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(text)) return map;
            foreach (string entry in text.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq <= 0) continue;
                map[entry.Substring(0, eq).Trim()] = entry.Substring(eq + 1).Trim();
            }
            return map;
        }

        static bool ReadBool(string name)
        {
            string v = Environment.GetEnvironmentVariable(name);
            return v != null && (v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase) || v.Equals("yes", StringComparison.OrdinalIgnoreCase));
        }
    }
}
