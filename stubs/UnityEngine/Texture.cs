// Stand-in for the Unity engine (not rebuilt): textures as RGBA pixel buffers (PNG/JPG through StbImageSharp and
// StbImageWriteSharp), sprites, the sprite atlas, asset bundles, the webcam device and screen capture.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8G8B8A8_SRGB = 8, R8G8B8A8_UNorm = 4 }
}

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public GraphicsFormat graphicsFormat => GraphicsFormat.R8G8B8A8_SRGB;
    }

    // Pixels are kept as RGBA bytes, the bottom row first, as Unity keeps them.
    public class Texture2D : Texture
    {
        internal byte[] pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            // Storage is always four bytes a pixel whatever the format, and mipChain is ignored; a
            // Unity RGB24 texture keeps three bytes a pixel.
            pixels = new byte[width * height * 4];
        }

        internal bool Load(byte[] data)
        {
            try
            {
                var img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                width = img.Width;
                height = img.Height;
                pixels = new byte[width * height * 4];
                int row = width * 4;
                for (int y = 0; y < height; y++) Array.Copy(img.Data, (height - 1 - y) * row, pixels, y * row, row);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public byte[] GetRawTextureData() => (byte[])pixels.Clone();
        public Color32[] GetPixels32(int miplevel = 0)
        {
            var r = new Color32[width * height];
            for (int i = 0; i < r.Length; i++) r[i] = new Color32(pixels[i * 4], pixels[i * 4 + 1], pixels[i * 4 + 2], pixels[i * 4 + 3]);
            return r;
        }
        public Color[] GetPixels() => GetPixels32().Select(c => (Color)c).ToArray();
        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < colors.Length && i * 4 < pixels.Length; i++)
            {
                pixels[i * 4] = colors[i].r; pixels[i * 4 + 1] = colors[i].g; pixels[i * 4 + 2] = colors[i].b; pixels[i * 4 + 3] = colors[i].a;
            }
        }
        public void SetPixels(Color[] colors) => SetPixels32(colors.Select(c => (Color32)c).ToArray());
        public Color GetPixel(int x, int y)
        {
            // No bounds check: an x past the width reads the next row and anything outside the
            // buffer throws, where Unity clamps or repeats by the wrap mode.
            int i = (y * width + x) * 4;
            return new Color32(pixels[i], pixels[i + 1], pixels[i + 2], pixels[i + 3]);
        }
        /// <summary>
        /// Empty because the pixel buffer is the only copy; in Unity this uploads the pixels to the
        /// GPU.
        /// </summary>
        public void Apply() { }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.Load(data);
        public static byte[] EncodeToPNG(this Texture2D tex) => EncodeArrayToPNG(tex.pixels, tex.graphicsFormat, (uint)tex.width, (uint)tex.height);

        static byte[] TopRowFirst(Array array, uint width, uint height)
        {
            var src = (byte[])array;
            int row = (int)width * 4;
            var data = new byte[row * height];
            for (int y = 0; y < height; y++) Array.Copy(src, y * row, data, ((int)height - 1 - y) * row, row);
            return data;
        }

        public static byte[] EncodeArrayToPNG(Array array, GraphicsFormat format, uint width, uint height, uint rowBytes = 0)
        {
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(TopRowFirst(array, width, height), (int)width, (int)height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }

        public static byte[] EncodeArrayToJPG(Array array, GraphicsFormat format, uint width, uint height, uint rowBytes = 0, int quality = 75)
        {
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(TopRowFirst(array, width, height), (int)width, (int)height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
            return ms.ToArray();
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture?.name ?? "" };
    }

    // The screen has no renderer here: a capture is a blank PNG of the Screen size.
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            var path = Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename);
            var blank = new Texture2D(Screen.width, Screen.height);
            File.WriteAllBytes(path, blank.EncodeToPNG());
            Debug.Log("CaptureScreenshot: " + path);
        }
    }

    // A bundle's named assets are the image files of the folder it is loaded from, and the objects the host adds.
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        string folder;

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle { folder = Path.GetDirectoryName(path), name = Path.GetFileName(path) };
            loaded.Add(bundle);
            return bundle;
        }
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => loaded.ToList();
        /// <summary>
        /// The flag is ignored: bundles only leave the list, where Unity given true also destroys
        /// the objects loaded from them.
        /// </summary>
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { loaded.Clear(); }

        public void AddAsset(string assetName, Object asset)
        {
            if (asset is GameObject go) go.isAsset = true;
            assets[assetName] = asset;
        }

        public Object LoadAsset(string assetName) => LoadAsset(assetName, typeof(Object));
        public T LoadAsset<T>(string assetName) where T : Object => LoadAsset(assetName, typeof(T)) as T;
        public Object LoadAsset(string assetName, Type type) => Find(assetName, type);

        Object Find(string assetName, Type type)
        {
            if (string.IsNullOrEmpty(assetName)) return null;
            if (assets.TryGetValue(assetName, out var o) && type.IsInstanceOfType(o)) return o;
            var key = Path.GetFileNameWithoutExtension(assetName);
            var match = assets.FirstOrDefault(p => string.Equals(Path.GetFileNameWithoutExtension(p.Key), key, StringComparison.OrdinalIgnoreCase) && type.IsInstanceOfType(p.Value));
            if (match.Value != null) return match.Value;
            if (!type.IsAssignableFrom(typeof(Texture2D)) && type != typeof(Sprite)) return null;
            var file = Directory.GetFiles(folder).FirstOrDefault(f =>
                (f.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
                && (string.Equals(Path.GetFileName(f), Path.GetFileName(assetName), StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(f), key, StringComparison.OrdinalIgnoreCase)));
            if (file == null) return null;
            var tex = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(file) };
            tex.LoadImage(File.ReadAllBytes(file));
            return type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : tex;
        }
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }

    // One stand-in device, giving frames of a flat colour at the asked size, turned by the angle the host sets.
    public class WebCamTexture : Texture
    {
        public static Color32 DeviceColor = new Color32(40, 120, 200, 255);
        public static WebCamDevice[] devices => new[] { new WebCamDevice { name = "Stand-in Camera", isFrontFacing = false } };
        public string deviceName { get; set; }
        public bool isPlaying { get; private set; }
        public int videoRotationAngle { get; set; }
        public bool videoVerticallyMirrored => false;

        public WebCamTexture() : this(devices[0].name, 640, 480) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
        {
            this.deviceName = deviceName;
            width = requestedWidth;
            height = requestedHeight;
        }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public Color[] GetPixels() => Enumerable.Repeat((Color)DeviceColor, width * height).ToArray();
    }
}

namespace UnityEngine.U2D
{
    // Holds the sprites the host puts in it.
    public class SpriteAtlas : Object
    {
        readonly List<Sprite> sprites = new List<Sprite>();
        public void Add(Sprite sprite) => sprites.Add(sprite);
        public Sprite GetSprite(string name) => sprites.FirstOrDefault(s => s.name == name);
    }
}
