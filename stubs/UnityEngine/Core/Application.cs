// Stand-in for Unity's Application, Screen, Cursor, PlayerPrefs, Resources, Debug, SceneManager and Assertions, written from what src/ calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using StandIn;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum CursorMode { Auto, ForceSoftware }

    // Paths and flags have public setters so that the host can play the player's settings.
    public static class Application
    {
        public delegate void LowMemoryCallback();

        static string streaming;

        public static string dataPath { get; set; } = Path.GetFullPath("Assets");
        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", "Pelvotix");
        public static string streamingAssetsPath { get => streaming ?? dataPath + "/StreamingAssets"; set => streaming = value; }
        public static string temporaryCachePath { get; set; } = Path.Combine(Path.GetTempPath(), "Pelvotix");
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// Unity raises lowMemory when the device runs short of memory, but nothing in this stub
        /// ever raises it.
        /// </summary>
        public static event LowMemoryCallback lowMemory;

        /// <summary>
        /// Unity's Quit closes the player, but this stub only sets a flag for the host to act on.
        /// </summary>
        public static void Quit() => Player.QuitRequested = true;
        /// <summary>
        /// Unity opens the URL with the system's default handler, but this stub only logs it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static Resolution currentResolution => new Resolution { width = width, height = height };

        /// <summary>
        /// Unlike Unity, this stub ignores the fullscreen argument and changes the size at once
        /// rather than at the end of the frame.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        /// <summary>
        /// Unity swaps the cursor image here, but this stub's body is empty.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    // Kept in a JSON file (kind-prefixed values), read lazily and written on each change.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        public static string FilePath { get; set; }
        static string CurrentPath => FilePath ?? Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != CurrentPath)
                {
                    loadedFrom = CurrentPath;
                    try
                    {
                        values = File.Exists(loadedFrom) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(loadedFrom)) : null;
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs unreadable, starting empty: " + e.Message);
                        values = null;
                    }
                    values ??= new Dictionary<string, string>();
                }
                return values;
            }
        }

        static string Get(string key, char kind) => Values.TryGetValue(key, out string v) && v.Length > 0 && v[0] == kind ? v.Substring(2) : null;

        static void Set(string key, char kind, string value)
        {
            Values[key] = kind + ":" + value;
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(Get(key, 'i'), out int v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
        public static void SetInt(string key, int value) => Set(key, 'i', value.ToString());
        public static void SetString(string key, string value) => Set(key, 's', value ?? "");
        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(CurrentPath)));
            File.WriteAllText(CurrentPath, JsonSerializer.Serialize(Values));
        }
    }

    // Loads from Application.dataPath/Resources (images).
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            path = path.Replace('\\', '/');
            if (cache.TryGetValue((path, systemTypeInstance), out Object hit) && hit != null)
            {
                return hit;
            }
            string dir = Path.GetDirectoryName(Path.Combine(Application.dataPath, "Resources", path));
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault() : null;
            if (file == null)
            {
                return null;
            }
            Object result = null;
            string ext = Path.GetExtension(file).ToLowerInvariant();
            bool image = ext == ".png" || ext == ".jpg" || ext == ".jpeg";
            // Unity's Resources.Load loads any asset type, but this stub loads only png and jpg
            // images as Texture2D and gives null for every other file or type.
            if (image && systemTypeInstance.IsAssignableFrom(typeof(Texture2D)))
            {
                result = new Texture2D(2, 2);
                ((Texture2D)result).LoadImage(File.ReadAllBytes(file));
            }
            if (result != null)
            {
                result.name = Path.GetFileName(path);
                cache[(path, systemTypeInstance)] = result;
            }
            return result;
        }

        /// <summary>
        /// Unlike Unity, this stub unloads nothing and keeps every cached result.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation(true);
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() : base("The object of type has been destroyed but you are still trying to access it.") { }
    }

    public static class TouchScreenKeyboard
    {
        public static bool hideInput { get; set; }
    }

    // The clipboard, kept in memory.
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class Debug
    {
        static string Text(object message) => message == null ? "Null" : message.ToString();

        public static void Log(object message) => Player.Log("Log", Text(message));
        public static void LogWarning(object message) => Player.Log("Warning", Text(message));
        public static void LogError(object message) => Player.Log("Error", Text(message));
        public static void LogErrorFormat(string format, params object[] args) => Player.Log("Error", string.Format(format, args));
        public static void LogException(Exception exception) => Player.Log("Exception", exception?.ToString());
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { buildIndex = Player.activeScene };

        // As in Unity, the load happens at the end of the current frame.
        public static void LoadScene(int sceneBuildIndex) => Player.pendingScene = sceneBuildIndex;
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert { }
}
