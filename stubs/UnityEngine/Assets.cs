// Stand-in for Unity's engine API: assets read from folders. Texture/Texture2D (PNG encode), Sprite, TextAsset,
// Material, Shader, AudioClip, Font; Resources (<base dir>/Resources/) and AssetBundle (a folder
// <StreamingAssets>/<bundle name>/, or a zip of one in memory). File kinds: .txt/.json/.bytes/... -> TextAsset;
// .png/.jpg -> Texture2D or Sprite (size read from the file, pixels blank); .wav/.ogg/.mp3 -> AudioClip;
// .asset -> a ScriptableObject: JSON of its fields plus "m_Script": "<type name>".
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture2D : Texture
    {
        Color32[] m_Pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        /// <summary>
        /// The format and mipChain constructor arguments are ignored: format always reports RGBA32,
        /// whereas Unity reports the format the texture was created with, such as RGB24.
        /// </summary>
        public TextureFormat format => TextureFormat.RGBA32;
        Color32[] Pixels => m_Pixels ?? (m_Pixels = new Color32[width * height]);
        /// <summary>
        /// Out-of-range coordinates are always clamped to the nearest edge pixel here, whatever
        /// wrapMode says; in Unity a texture whose wrapMode is Repeat wraps them instead.
        /// </summary>
        public Color GetPixel(int x, int y) => Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) Pixels[y * width + x] = c; }
        public Color[] GetPixels() => Pixels.Select(p => (Color)p).ToArray();
        public void SetPixels(Color[] colors) { for (int i = 0; i < Math.Min(colors.Length, Pixels.Length); i++) Pixels[i] = colors[i]; }
        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, Pixels, Math.Min(colors.Length, Pixels.Length)); }
        /// <summary>
        /// Both Apply overloads do nothing here because pixels live only in the array; in Unity
        /// Apply uploads the changed pixels to the GPU so they are drawn.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public bool Resize(int w, int h) { width = w; height = h; m_Pixels = null; return true; }
        /// <summary>
        /// Does nothing, so the texture keeps its old pixels; Unity copies the given rectangle of
        /// the active render target into the texture at destX, destY.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        /// <summary>Reads the image size from a PNG or JPEG header; pixels stay blank.</summary>
        public bool LoadImage(byte[] data)
        {
            var size = AssetFiles.ImageSize(data);
            if (size == null) return false;
            width = size.Value.w; height = size.Value.h; m_Pixels = null; return true;
        }
        /// <summary>A real PNG (RGBA, 8 bit) of the pixels.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++) { var p = Pixels[y * width + x]; raw.WriteByte(p.r); raw.WriteByte(p.g); raw.WriteByte(p.b); raw.WriteByte(p.a); }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13]; BE(ihdr, 0, width); BE(ihdr, 4, height); ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static void BE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4]; BE(len, 0, data.Length); s.Write(len, 0, 4);
            var td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray(); s.Write(td, 0, td.Length);
            uint c = 0xFFFFFFFF;
            foreach (var bt in td) { c ^= bt; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; }
            var crc = new byte[4]; BE(crc, 0, (int)~c); s.Write(crc, 0, 4);
        }
        /// <summary>
        /// Returns PNG bytes, not JPEG, unlike Unity, whose EncodeToJPG gives JPEG-encoded data.
        /// </summary>
        public byte[] EncodeToJPG() => EncodeToPNG();
        /// <summary>
        /// Each read gives a new 4x4 texture whose pixels are all zero, so whiteTexture is not
        /// white here; Unity's whiteTexture is white and its blackTexture black.
        /// </summary>
        public static Texture2D whiteTexture => new Texture2D(4, 4);
        public static Texture2D blackTexture => new Texture2D(4, 4);
    }
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImage(data);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default(Vector4))
        { var s = Create(texture, rect, pivot, pixelsPerUnit); s.border = border; return s; }
    }
    public enum SpriteMeshType { FullRect, Tight }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public byte[] bytes => m_Bytes;
        public string text => Encoding.UTF8.GetString(m_Bytes);
        public override string ToString() => text;
    }

    public class Shader : Object
    {
        static readonly List<string> s_Ids = new List<string>();
        public static int PropertyToID(string name) { int i = s_Ids.IndexOf(name); if (i < 0) { s_Ids.Add(name); i = s_Ids.Count - 1; } return i; }
        internal static string IdToName(int id) => id >= 0 && id < s_Ids.Count ? s_Ids[id] : id.ToString();
        /// <summary>
        /// Gives a new Shader for any name, even one no shader has; Unity's Shader.Find returns
        /// null when no shader of that name is found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    /// <summary>Holds colours, textures and floats by property name.</summary>
    public class Material : Object
    {
        internal bool m_Instance;
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            foreach (var kv in source.m_Props) m_Props[kv.Key] = kv.Value;
        }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public int renderQueue { get; set; } = -1;
        public void SetColor(string name, Color c) => m_Props[name] = c;
        public void SetColor(int id, Color c) => SetColor(Shader.IdToName(id), c);
        public Color GetColor(string name) => m_Props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        public Color GetColor(int id) => GetColor(Shader.IdToName(id));
        public void SetTexture(string name, Texture t) => m_Props[name] = t;
        public void SetTexture(int id, Texture t) => SetTexture(Shader.IdToName(id), t);
        public Texture GetTexture(string name) => m_Props.TryGetValue(name, out var v) ? v as Texture : null;
        public Texture GetTexture(int id) => GetTexture(Shader.IdToName(id));
        public void SetFloat(string name, float f) => m_Props[name] = f;
        public void SetFloat(int id, float f) => SetFloat(Shader.IdToName(id), f);
        public float GetFloat(string name) => m_Props.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetInt(string name, int i) => SetFloat(name, i);
        public void SetVector(string name, Vector4 v) => m_Props[name] = v;
        public bool HasProperty(string name) => m_Props.ContainsKey(name);
        /// <summary>
        /// Keywords are not recorded in this stub; in Unity EnableKeyword and DisableKeyword turn
        /// shader keywords on and off for the material.
        /// </summary>
        public void EnableKeyword(string k) { }
        public void DisableKeyword(string k) { }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
        public int samples { get; internal set; }
        public int frequency { get; internal set; } = 44100;
        public int channels { get; internal set; } = 2;
        /// <summary>
        /// Returns true and loads nothing, so samples stays 0 unless set; Unity's LoadAudioData
        /// loads the clip's audio data.
        /// </summary>
        public bool LoadAudioData() => true;
    }

    public class Font : Object
    {
        public int fontSize { get; set; }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
    }

    /// <summary>Reads assets from &lt;base directory&gt;/Resources/ (the build copies 001_Battleship/Resources there).</summary>
    public static class Resources
    {
        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(path);
            foreach (var f in Directory.GetFiles(dir).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)).OrderBy(f => f))
            {
                var a = AssetFiles.Load(f, systemTypeInstance, Resolve);
                if (a != null) return a;
            }
            return null;
        }
        static Object Resolve(string name, Type t) => Load(name, t);
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = Path.Combine(Root, path ?? "");
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f)
                .Select(f => AssetFiles.Load(f, systemTypeInstance, Resolve)).Where(a => a != null).ToArray();
        }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        /// <summary>
        /// The asset is loaded at once, before the request is returned; Unity's LoadAsync loads it
        /// in the background over later frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type = null) => new ResourceRequest { m_Asset = Load(path, type ?? typeof(Object)) };
        /// <summary>
        /// UnloadAsset frees nothing and UnloadUnusedAssets returns an operation without unloading
        /// anything; in Unity both release asset memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle m_Bundle;
        public AssetBundle assetBundle => m_Bundle;
    }
    public class AssetBundleRequest : AsyncOperation
    {
        internal Object[] m_Assets;
        public Object asset => m_Assets != null && m_Assets.Length > 0 ? m_Assets[0] : null;
        public Object[] allAssets => m_Assets ?? new Object[0];
    }

    /// <summary>A bundle is a folder whose files are its assets; an asset asked for by a path is found by its
    /// file name, with or without extension, ignoring case.</summary>
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        readonly string m_Folder;
        readonly Dictionary<string, Object> m_Cache = new Dictionary<string, Object>();
        AssetBundle(string folder, string bundleName) { m_Folder = folder; name = bundleName; }

        public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0, 0);
        /// <summary>
        /// crc and offset are ignored here; in Unity a non-zero crc is checked against the bundle's
        /// data and offset says where in the file the bundle begins.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset = 0)
        {
            if (!Directory.Exists(path)) { Debug.LogError($"Unable to open archive file: {path}"); return null; }
            var full = Path.GetFullPath(path);
            if (s_Loaded.Any(b => b.m_Folder == full)) { Debug.LogError($"The AssetBundle '{path}' can't be loaded because another AssetBundle with the same files is already loaded."); return null; }
            var b = new AssetBundle(full, Path.GetFileName(full.TrimEnd('/', '\\')));
            s_Loaded.Add(b);
            return b;
        }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest { m_Bundle = LoadFromFile(path) };
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset = 0) => LoadFromFileAsync(path);
        /// <summary>The bytes are a zip archive of a bundle folder; it is unpacked to a temporary folder.</summary>
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc = 0)
        {
            try
            {
                var dir = Path.Combine(Path.GetTempPath(), "unity-bundles", Guid.NewGuid().ToString("N"));
                using (var zip = new ZipArchive(new MemoryStream(binary))) zip.ExtractToDirectory(dir);
                return LoadFromFile(dir);
            }
            catch (InvalidDataException) { Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'."); return null; }
        }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc = 0) => new AssetBundleCreateRequest { m_Bundle = LoadFromMemory(binary, crc) };
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => s_Loaded.ToArray();
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in s_Loaded.ToArray()) b.Unload(unloadAllObjects); }

        public bool isStreamedSceneAssetBundle => false;
        IEnumerable<string> Files => Directory.Exists(m_Folder) ? Directory.GetFiles(m_Folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
        string FindFile(string assetName)
        {
            var n = Path.GetFileName((assetName ?? "").Replace('\\', '/').TrimEnd('/'));
            return Files.FirstOrDefault(f => string.Equals(Path.GetFileName(f), n, StringComparison.OrdinalIgnoreCase))
                ?? Files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), n, StringComparison.OrdinalIgnoreCase));
        }
        Object LoadFile(string file, Type type)
        {
            if (file == null) return null;
            var key = file + "|" + AssetFiles.Kind(type);
            if (m_Cache.TryGetValue(key, out var a) && type.IsInstanceOfType(a)) return a;
            a = AssetFiles.Load(file, type, (n, t) => LoadAsset(n, t));
            if (a != null) m_Cache[key] = a;
            return a;
        }
        public bool Contains(string name) => FindFile(name) != null;
        public string[] GetAllAssetNames() => Files.Select(f => Path.GetRelativePath(m_Folder, f).Replace('\\', '/').ToLowerInvariant()).ToArray();
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name, Type type)
        {
            var n = Path.GetFileName((name ?? "").Replace('\\', '/'));
            foreach (var f in Files.Where(f => string.Equals(Path.GetFileName(f), n, StringComparison.OrdinalIgnoreCase)
                                            || string.Equals(Path.GetFileNameWithoutExtension(f), n, StringComparison.OrdinalIgnoreCase)))
            {
                var a = LoadFile(f, type);
                if (a != null) return a;
            }
            return null;
        }
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { var a = LoadAsset(name, type); return new AssetBundleRequest { m_Assets = a != null ? new[] { a } : new Object[0] }; }
        public Object[] LoadAllAssets() => LoadAllAssets(typeof(Object));
        public T[] LoadAllAssets<T>() where T : Object => LoadAllAssets(typeof(T)).Cast<T>().ToArray();
        public Object[] LoadAllAssets(Type type) => Files.Select(f => LoadFile(f, type)).Where(a => a != null).ToArray();
        public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object => new AssetBundleRequest { m_Assets = LoadAllAssets(typeof(T)) };
        public void Unload(bool unloadAllLoadedObjects)
        {
            s_Loaded.Remove(this);
            if (unloadAllLoadedObjects) foreach (var a in m_Cache.Values) EngineLoop.DestroyNow(a);
            m_Cache.Clear();
            m_Destroyed = true;
        }
    }

    /// <summary>Turns a file into the asset of the wanted type (or null when the file isn't one).</summary>
    internal static class AssetFiles
    {
        static readonly string[] s_Text = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        static readonly string[] s_Image = { ".png", ".jpg", ".jpeg" };
        static readonly string[] s_Audio = { ".wav", ".ogg", ".mp3" };

        internal static string Kind(Type t) => t == typeof(Sprite) ? "sprite" : typeof(Texture).IsAssignableFrom(t) ? "texture" : t.FullName;

        internal static Object Load(string file, Type wanted, Func<string, Type, Object> resolve)
        {
            wanted = wanted ?? typeof(Object);
            var ext = Path.GetExtension(file).ToLowerInvariant();
            var name = Path.GetFileNameWithoutExtension(file);
            Object a = null;
            if (s_Text.Contains(ext)) a = new TextAsset(File.ReadAllBytes(file));
            else if (s_Image.Contains(ext))
            {
                var tex = new Texture2D(0, 0) { name = name };
                tex.LoadImage(File.ReadAllBytes(file));
                a = wanted == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : (Object)tex;
            }
            else if (s_Audio.Contains(ext)) a = new AudioClip { length = AudioLength(file) };
            else if (ext == ".asset") a = JsonUtility.LoadScriptableObject(File.ReadAllText(file), wanted, resolve);
            if (a == null || !wanted.IsInstanceOfType(a)) return null;
            a.name = name;
            return a;
        }

        /// <summary>
        /// Only a RIFF (WAV) file gets a length, taken as its bytes after a 44-byte header divided
        /// by the byte rate; .ogg and .mp3 clips get 0 here, whereas Unity gives their real length.
        /// Example: 88,244 bytes at 176,400 bytes per second gives (88,244 - 44) / 176,400 = 0.5 s.
        /// </summary>
        static float AudioLength(string file)
        {
            var b = File.ReadAllBytes(file);
            if (b.Length > 44 && Encoding.ASCII.GetString(b, 0, 4) == "RIFF")
            {
                int byteRate = BitConverter.ToInt32(b, 28);
                return byteRate > 0 ? (b.Length - 44) / (float)byteRate : 0f;
            }
            return 0f;
        }

        internal static (int w, int h)? ImageSize(byte[] d)
        {
            if (d == null || d.Length < 24) return null;
            if (d[0] == 137 && d[1] == 80 && d[2] == 78 && d[3] == 71)
                return ((d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19], (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23]);
            if (d[0] == 0xFF && d[1] == 0xD8)
                for (int i = 2; i + 9 < d.Length;)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    int marker = d[i + 1], len = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3) return ((d[i + 7] << 8) | d[i + 8], (d[i + 5] << 8) | d[i + 6]);
                    i += 2 + len;
                }
            return null;
        }
    }
}
