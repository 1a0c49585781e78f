// Stand-in for the Unity engine (UnityEngine): logging, time, player prefs, input, JSON, rendering
// and audio components, downloads (WWW) and the inspector attributes the game's scripts use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Engine.Log.WriteLine(message);
        public static void LogWarning(object message) => Engine.Log.WriteLine("Warning: " + message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));

        public static void LogError(object message)
        {
            Engine.Errors.Add(message + "");
            Engine.Log.WriteLine("Error: " + message);
        }

        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
    }

    public static class Application
    {
        /// <summary>Shows the player the URL that would open.</summary>
        public static void OpenURL(string url) => Engine.Show("open URL: " + url);
    }

    public static class Time
    {
        public static float timeScale = 1f;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int sleepTimeout = SleepTimeout.SystemSetting;
    }

    /// <summary>Kept in a JSON file whose path is a setting (FilePath), so a later launch sees what was saved.</summary>
    public static class PlayerPrefs
    {
        private static string path = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "player.prefs.json";
        private static Dictionary<string, object> values;

        public static string FilePath
        {
            get => path;
            set { path = value; values = null; }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) ?? new Dictionary<string, object>() : new Dictionary<string, object>();
                return values;
            }
        }

        /// <summary>
        /// Every setter here writes the whole file at once, whereas Unity keeps changes in memory
        /// until PlayerPrefs.Save is called or the application quits.
        /// </summary>
        private static void Save() => File.WriteAllText(path, JsonConvert.SerializeObject(Values, Formatting.Indented));

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) { Values[key] = (long)value; Save(); }
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
    }

    /// <summary>The host sets the pointer and taps; GetButtonDown("Fire1") holds for the frame of the tap.</summary>
    public static class Input
    {
        private static bool tapped, tapThisFrame;
        public static Vector3 mousePosition { get; set; }

        public static void Tap(Vector3 screenPosition)
        {
            mousePosition = screenPosition;
            tapped = true;
        }

        /// <summary>
        /// Only the name "Fire1" and the host's taps count in this stub; Unity looks up any button
        /// defined in its Input Manager.
        /// </summary>
        public static bool GetButtonDown(string buttonName)
        {
            if (tapped) { tapped = false; tapThisFrame = true; }
            return buttonName == "Fire1" && tapThisFrame;
        }

        internal static void EndFrame() { tapThisFrame = false; tapped = false; }
        internal static void Clear() { EndFrame(); mousePosition = Vector3.zero; }
    }

    /// <summary>Unity's JsonUtility on Newtonsoft.Json: fields only (public or [SerializeField]), [NonSerialized] left out.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, settings);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);

        private sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                objectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                    .Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType && objectType.GetConstructor(Type.EmptyTypes) == null)
                {
                    contract.OverrideCreator = null;
                    contract.CreatorParameters.Clear();
                    contract.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }
                return contract;
            }
        }
    }

    #region Inspector attributes

    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : PropertyAttribute
    {
        public readonly float height;
        public SpaceAttribute() : this(8) { }
        public SpaceAttribute(float height) { this.height = height; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    #endregion

    #region Rendering and audio

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, name = texture?.name };
    }

    public class Material : Object
    {
        public Texture mainTexture;
        public Color color = Color.white;

        public Material() { }
        public Material(Material source) { name = source.name; mainTexture = source.mainTexture; color = source.color; }
    }

    public class Renderer : Component
    {
        private Material instance;
        public bool enabled = true;

        public Material material
        {
            get => instance ?? (instance = new Material { name = name + " (Instance)" });
            set => instance = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Every clip lasts half a second in this stub; in Unity, length is read-only and comes
        /// from the audio data.
        /// </summary>
        public float length = 0.5f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        private long playingUntilMs = -1;

        public bool isPlaying => Engine.ClockMs < playingUntilMs;

        /// <summary>
        /// Plays no sound in this stub: it only marks the source as playing for the clip's length
        /// and, when the listener volume is above zero, shows the clip's name.
        /// </summary>
        public void Play()
        {
            if (clip == null) return;
            playingUntilMs = Engine.ClockMs + (long)(clip.length * 1000);
            if (AudioListener.volume > 0) Engine.Show("sound: " + clip.name);
        }
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }

    #endregion

    /// <summary>Downloads its URL with HttpClient; the texture is set when the bytes are a PNG or JPEG.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        private readonly Task<byte[]> download;
        private Texture2D decoded;
        private bool decodedDone;

        public readonly string url;

        public WWW(string url)
        {
            this.url = url;
            download = Task.Run(async () =>
            {
                using (HttpResponseMessage response = await client.GetAsync(url))
                {
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsByteArrayAsync();
                }
            });
        }

        /// <summary>Waits a little real time each frame, so that a local answer arrives within the frame.</summary>
        public bool isDone => download.IsCompleted || WaitBriefly();
        public override bool keepWaiting => !isDone;
        public byte[] bytes => isDone && download.Status == TaskStatus.RanToCompletion ? download.Result : null;

        public string error
        {
            get
            {
                if (!isDone) return null;
                if (download.IsFaulted) return download.Exception.GetBaseException().Message;
                // Unlike Unity's WWW, where error stays null after a successful download, this
                // stub also reports an error when the bytes are not a PNG or JPEG.
                return texture == null ? "The downloaded data is not a PNG or JPEG image" : null;
            }
        }

        public Texture2D texture
        {
            get
            {
                if (!decodedDone && isDone)
                {
                    decodedDone = true;
                    decoded = Decode(bytes, url);
                }
                return decoded;
            }
        }

        private bool WaitBriefly()
        {
            try { return download.Wait(200); }
            catch (AggregateException) { return true; }
        }

        private static Texture2D Decode(byte[] data, string url)
        {
            if (data == null) return null;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
                return new Texture2D(BigEndian(data, 16), BigEndian(data, 20)) { name = url };
            if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte marker = data[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        return new Texture2D((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]) { name = url };
                    i += 2 + ((data[i + 2] << 8) | data[i + 3]);
                }
            }
            return null;
        }

        private static int BigEndian(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];

        public void Dispose() { }
    }
}

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    /// <summary>Loads the game's resources from the Resources folder beside the program (src/Resources).</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string dir = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources");
            foreach (string ext in new[] { ".json", ".txt", "" })
            {
                string file = System.IO.Path.Combine(dir, path + ext);
                if (System.IO.File.Exists(file) && typeof(T).IsAssignableFrom(typeof(TextAsset)))
                    return (T)(Object)new TextAsset { name = System.IO.Path.GetFileName(path), text = System.IO.File.ReadAllText(file) };
            }
            return null;
        }
    }
}
