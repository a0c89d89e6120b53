// Stands in for the Unity engine: PlayerPrefs, kept as JSON in a file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");
        static Dictionary<string, object> Load() =>
            File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();
        static void Set(string key, object value) { var d = Load(); d[key] = value; File.WriteAllText(FilePath, JsonConvert.SerializeObject(d)); }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void Save() { }
    }
}
