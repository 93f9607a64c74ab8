// Stand-in for the Unity engine, which can't be had here: only the members that the scripts call, enough for
// them to run outside the player. It is not the engine; the scenes themselves are not written.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        // Runs the routine to its end at once: a request that it yields is sent and answered before it goes on.
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext()) { }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    // Keeps its keys across runs, as the player does, in one plain file in the working directory.
    public static class PlayerPrefs
    {
        const string file = "PlayerPrefs.json";

        public static string GetString(string key) => Load().TryGetValue(key, out string value) ? value : "";

        public static void SetString(string key, string value)
        {
            Dictionary<string, string> prefs = Load();
            prefs[key] = value;
            File.WriteAllText(file, JsonSerializer.Serialize(prefs));
        }

        static Dictionary<string, string> Load() => File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
            : new Dictionary<string, string>();
    }

    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer }

    public static class Application
    {
        // The player value of the system that this runs on.
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Every scene path loaded so far, in order, for the example and the tests to read.
        public static readonly List<string> loadedScenes = new List<string>();

        public static void LoadScene(string sceneName)
        {
            Debug.Log("LoadScene: " + sceneName);
            loadedScenes.Add(sceneName);
        }
    }
}

namespace UnityEngine.UI
{
    public class InputField
    {
        public string text { get; set; } = "";
    }
}
