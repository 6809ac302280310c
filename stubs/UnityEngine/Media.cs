// Plain stand-in of the Unity engine (not the engine): audio clips and sources (no sound device),
// WWW downloads, textures and sprites, JSON, particles, and the application's services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN, MPEG }

    public class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool SetData(float[] values, int offsetSamples) { Array.Copy(values, 0, data, offsetSamples * channels, Math.Min(values.Length, data.Length - offsetSamples * channels)); return true; }

        /// <summary>Interleaved samples from the offset on.</summary>
        public bool GetData(float[] values, int offsetSamples) { Array.Copy(data, offsetSamples * channels, values, 0, Math.Min(values.Length, data.Length - offsetSamples * channels)); return true; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Only flags the source as playing: no sound is produced, and isPlaying stays true until
        /// Stop is called, whereas Unity clears it once a clip that does not loop finishes.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public static class AudioListener
    {
        public static bool pause;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
    }

    /// <summary>Fetches at once, so isDone is true when the constructor returns.</summary>
    public class WWW
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        public string url { get; }
        public bool isDone { get; } = true;
        public string error { get; }
        public byte[] bytes { get; } = new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);

        public WWW(string url)
        {
            this.url = url;
            try
            {
                if (url.StartsWith("file://")) bytes = File.ReadAllBytes(new Uri(url).LocalPath);
                else
                {
                    using HttpResponseMessage response = http.GetAsync(url).Result;
                    bytes = response.Content.ReadAsByteArrayAsync().Result;
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = (e.InnerException ?? e).Message;
            }
        }

        /// <summary>Width and height come from the PNG header; other data gives the engine's 8×8 placeholder.</summary>
        public Texture2D texture => bytes.Length > 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G'
            ? new Texture2D(BigEndian(16), BigEndian(20)) : new Texture2D(8, 8);

        int BigEndian(int at) => bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];

        /// <summary>
        /// All three arguments are ignored here: the bytes are always decoded as MP3 with NLayer,
        /// whereas Unity picks the decoder from audioType. Any decoding failure is logged and gives
        /// an empty clip of 0 samples, 1 channel and 44100 Hz.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            try
            {
                var mp3 = new NLayer.MpegFile(new MemoryStream(bytes));
                var samples = new List<float>();
                var buffer = new float[8192];
                int n;
                while ((n = mp3.ReadSamples(buffer, 0, buffer.Length)) > 0) samples.AddRange(buffer.Take(n));
                AudioClip clip = AudioClip.Create(Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath), samples.Count / mp3.Channels, mp3.Channels, mp3.SampleRate, false);
                clip.SetData(samples.ToArray(), 0);
                return clip;
            }
            catch (Exception e)
            {
                Debug.LogError("Cannot decode audio from " + url + ": " + e.Message);
                return AudioClip.Create("", 0, 1, 44100, false);
            }
        }

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>Public fields of [Serializable] classes; absent or null strings read as "".</summary>
        public static T FromJson<T>(string json)
        {
            T value = JsonSerializer.Deserialize<T>(json, options);
            EmptyStrings(value);
            return value;
        }

        static void EmptyStrings(object o)
        {
            if (o == null || o is string || o.GetType().IsPrimitive) return;
            if (o is Array a) { foreach (object x in a) EmptyStrings(x); return; }
            foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.FieldType == typeof(string) && f.GetValue(o) == null) f.SetValue(o, "");
                else EmptyStrings(f.GetValue(o));
            }
        }
    }

    /// <summary>Plain stand-in: a burst of particles when it plays, moved by their velocity, gone after a second.</summary>
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position, velocity;
            public float remainingLifetime;
        }

        List<Particle> particles = new List<Particle>();
        public bool playOnAwake = true;
        public int particleCount => particles.Count;

        void Start() { if (playOnAwake) Play(); }

        void Update()
        {
            for (int i = 0; i < particles.Count; i++)
            {
                Particle p = particles[i];
                p.position += p.velocity * Time.deltaTime;
                p.remainingLifetime -= Time.deltaTime;
                particles[i] = p;
            }
            particles.RemoveAll(p => p.remainingLifetime <= 0);
        }

        public void Play()
        {
            for (int i = 0; i < 20; i++)
                particles.Add(new Particle { position = transform.position, velocity = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f)), remainingLifetime = 1 });
        }

        /// <summary>
        /// Removes every live particle at once, whereas Unity's default Stop only halts emission
        /// and lets existing particles finish their lifetimes.
        /// </summary>
        public void Stop() => particles.Clear();

        public int GetParticles(Particle[] buffer)
        {
            int n = Math.Min(buffer.Length, particles.Count);
            particles.CopyTo(0, buffer, 0, n);
            return n;
        }

        public void SetParticles(Particle[] buffer, int size) => particles = buffer.Take(size).ToList();
    }

    public static class Application
    {
        static string dataPath;

        /// <summary>By default the user's local application-data folder.</summary>
        public static string persistentDataPath
        {
            get => dataPath ?? Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create)).FullName;
            // Unity's persistentDataPath is read-only, but here the host can set it. The getter
            // falls back to the local application-data folder, creating it if needed, only while
            // no path has been set.
            set => dataPath = value;
        }

        /// <summary>No browser here: prints the address.</summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
    }

    /// <summary>Plain stand-in of the sign-in service: there is none, so it always fails.</summary>
    public static class Social
    {
        public class LocalUser
        {
            public void Authenticate(Action<bool> callback) => callback(false);
        }

        public static LocalUser localUser { get; } = new LocalUser();
    }
}

namespace UnityEngine.Analytics
{
    /// <summary>Plain stand-in of the analytics service: logs the event.</summary>
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData = null) =>
            Console.WriteLine("Analytics: " + customEventName + (eventData == null ? "" : " " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value))));
    }
}
