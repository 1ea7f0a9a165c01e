// Stand-in for the Unity engine's assets and loading: WWW, Resources, AssetBundle, and the asset types
// (TextAsset, Sprite, Texture2D, AudioClip, Shader) with AudioSource, Camera, ParticleSystem, LineRenderer.
// Resources reads the game's Resources folder copied beside the program (src/Resources): an image file
// gives a Sprite or Texture2D, a .prefab file a blank GameObject asset (with one blank child for each
// line of the file that is not a # comment), a .json file a ScriptableObject of
// the asked type with its public fields filled, any other file a TextAsset.
// The stand-in's asset-bundle format: a bundle file is a zip whose entries are its assets, each named by
// its asset name plus an extension: .txt gives a TextAsset, .wav an AudioClip, .png/.jpg a Sprite or
// Texture2D, .prefab a blank GameObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }

        public string text { get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); } }
    }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class Sprite : Object { }

    public class Shader : Object { }

    public class AudioClip : Object
    {
        public float length { get; internal set; }

        /// <summary>Reads the length of PCM WAV data from its fmt and data chunks.</summary>
        internal static AudioClip FromWav(string name, byte[] wav)
        {
            int channels = 1, rate = 1, bits = 8, dataSize = 0;
            for (int pos = 12; pos + 8 <= wav.Length;)
            {
                string id = Encoding.ASCII.GetString(wav, pos, 4);
                int size = BitConverter.ToInt32(wav, pos + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(wav, pos + 10);
                    rate = BitConverter.ToInt32(wav, pos + 12);
                    bits = BitConverter.ToInt16(wav, pos + 22);
                }
                else if (id == "data")
                {
                    dataSize = size;
                }
                pos += 8 + size + (size & 1);
            }
            return new AudioClip { name = name, length = dataSize / (float)(rate * channels * bits / 8) };
        }
    }

    /// <summary>Plays a clip: isPlaying holds while the clip's length runs in frame time.</summary>
    public class AudioSource : Behaviour
    {
        private float startTime;
        private bool playing;

        public AudioClip clip { get; set; }

        public bool isPlaying { get { return playing && clip != null && Time.time - startTime < clip.length; } }

        public void Play()
        {
            playing = true;
            startTime = Time.time;
        }

        public void Stop() { playing = false; }
    }

    public class Camera : Behaviour { }

    public class ParticleSystem : Component { }

    public class LineRenderer : Component
    {
        private Vector3[] points = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;

        public int positionCount
        {
            get { return points.Length; }
            set { Array.Resize(ref points, value); }
        }

        public void SetPosition(int index, Vector3 position) { points[index] = position; }

        public Vector3 GetPosition(int index) { return points[index]; }
    }

    internal static class AssetReader
    {
        internal static readonly string[] Images = { ".png", ".jpg", ".jpeg", ".bmp" };

        internal static Object Read(string name, string extension, byte[] data, Type type)
        {
            extension = extension.ToLowerInvariant();
            Object asset;
            if (Images.Contains(extension)) asset = typeof(Texture2D).IsAssignableFrom(type) ? new Texture2D() : (Object)new Sprite();
            else if (extension == ".prefab")
            {
                GameObject prefab = GameObject.CreateAsset(name);
                foreach (string line in Encoding.UTF8.GetString(data).Split('\n'))
                {
                    if (line.Trim().Length > 0 && !line.StartsWith("#")) GameObject.CreateAsset(line.Trim()).transform.SetParentRaw(prefab.transform);
                }
                asset = prefab;
            }
            else if (extension == ".wav") asset = AudioClip.FromWav(name, data);
            else if (extension == ".json" && typeof(ScriptableObject).IsAssignableFrom(type))
            {
                asset = (Object)JsonSerializer.Deserialize(data, type, new JsonSerializerOptions { IncludeFields = true });
            }
            else asset = new TextAsset { bytes = data };
            asset.name = name;
            return type.IsInstanceOfType(asset) ? asset : null;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>The Resources folder that ships with the game, copied beside the program.</summary>
        internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path, Type type)
        {
            string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? string.Empty);
            string name = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, name + ".*").FirstOrDefault();
            if (file == null) return null;
            return AssetReader.Read(name, Path.GetExtension(file), File.ReadAllBytes(file), type);
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return new ResourceRequest { asset = Load(path, typeof(T)) };
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        private Dictionary<string, KeyValuePair<string, byte[]>> entries = new Dictionary<string, KeyValuePair<string, byte[]>>(StringComparer.OrdinalIgnoreCase);
        private List<Object> loadedObjects = new List<Object>();

        /// <summary>The bundles loaded and not yet unloaded.</summary>
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            return loaded.ToArray();
        }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            AssetBundle ab = new AssetBundle { name = Path.GetFileName(path) };
            using (ZipArchive zip = ZipFile.OpenRead(path))
            {
                foreach (ZipArchiveEntry e in zip.Entries)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (Stream s = e.Open()) s.CopyTo(ms);
                        ab.entries[Path.GetFileNameWithoutExtension(e.FullName)] = new KeyValuePair<string, byte[]>(Path.GetExtension(e.FullName), ms.ToArray());
                    }
                }
            }
            loaded.Add(ab);
            return ab;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
        }

        public Object LoadAsset(string name, Type type)
        {
            KeyValuePair<string, byte[]> entry;
            if (!entries.TryGetValue(name, out entry)) return null;
            Object asset = AssetReader.Read(name, entry.Key, entry.Value, type);
            if (asset != null) loadedObjects.Add(asset);
            return asset;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return (T)LoadAsset(name, typeof(T));
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            return new AssetBundleRequest { asset = LoadAsset(name, typeof(T)) };
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return new AssetBundleRequest { asset = LoadAsset(name, type) };
        }

        /// <summary>With true, the objects loaded from the bundle are destroyed too, as in Unity.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            entries.Clear();
            loaded.Remove(this);
            if (unloadAllLoadedObjects) foreach (Object o in loadedObjects) DestroyImmediate(o);
        }
    }

    /// <summary>An asynchronous GET of an http(s) or file:// address; error is set on failure or an HTTP status of 400 or more.</summary>
    public class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private volatile bool done;

        public string url { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }

        public bool isDone { get { return done; } }

        public float progress { get { return done ? 1f : 0f; } }

        public string text { get { return bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); } }

        public WWW(string url)
        {
            this.url = url;
            Task.Run(Fetch);
        }

        private async Task Fetch()
        {
            try
            {
                if (url.StartsWith("file://"))
                {
                    bytes = await File.ReadAllBytesAsync(new Uri(url).LocalPath);
                }
                else
                {
                    using (HttpResponseMessage response = await client.GetAsync(url))
                    {
                        bytes = await response.Content.ReadAsByteArrayAsync();
                        if ((int)response.StatusCode >= 400) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                bytes = new byte[0];
            }
            done = true;
        }

        public void Dispose() { }
    }
}
