// Stand-in for the Unity engine, written from the game's calls: Resources reads Player.ResourcesFolder
// (text files as TextAsset, images as blank Texture2D/Sprite) and prefabs the host registers; the
// asset types TextAsset, Texture, Texture2D and Sprite hold plain values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".gif", ".bmp" };

        // ---- stand-in API ----
        // Makes a GameObject tree a prefab asset: out of the scene, no life cycle, not found by the
        // finders, kept over scene loads and Player.Reset; its root counts as active in its copies.
        // Build the tree under an inactive root (so that no Awake runs), then call this.
        public static GameObject MakePrefab(GameObject root)
        {
            MarkAsset(root);
            root.activeSelf = true;
            return root;
        }

        static void MarkAsset(GameObject go)
        {
            foreach (Component c in go.components)
            {
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    Player.behaviours.Remove(mb);
                }
            }
            go.isAsset = true;
            Player.objects.Remove(go);
            foreach (Transform t in go.transform.children) MarkAsset(t.gameObject);
        }

        // Load(path) of a GameObject asset returns what is registered here (a GameObject is made a prefab).
        public static void RegisterPrefab(string path, Object asset)
        {
            if (asset is GameObject go && !go.isAsset) MakePrefab(go);
            prefabs[path] = asset;
        }

        // ---- Unity API ----
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (prefabs.TryGetValue(path, out Object p) && systemTypeInstance.IsInstanceOfType(p)) return p;
            foreach (string file in FindFiles(path))
            {
                Object a = AssetOf(file, systemTypeInstance);
                if (a != null) return a;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            Object[] all = LoadAll(path, typeof(T));
            var result = new T[all.Length];
            Array.Copy(all, result, all.Length);
            return result;
        }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var result = new List<Object>();
            string dir = Path.Combine(Player.ResourcesFolder, path);
            if (Directory.Exists(dir))
            {
                var files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
                files.Sort(StringComparer.Ordinal);
                foreach (string f in files)
                {
                    if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                    Object a = AssetOf(f, systemTypeInstance);
                    if (a != null) result.Add(a);
                }
            }
            else
            {
                foreach (string file in FindFiles(path))
                {
                    Object a = AssetOf(file, systemTypeInstance);
                    if (a != null) result.Add(a);
                }
            }
            foreach (var kv in prefabs)
                if (kv.Key.StartsWith(path.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase) && systemTypeInstance.IsInstanceOfType(kv.Value))
                    result.Add(kv.Value);
            return result.ToArray();
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var kv in new List<KeyValuePair<string, Object>>(cache))
                if (ReferenceEquals(kv.Value, assetToUnload)) cache.Remove(kv.Key);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            cache.Clear();
            return new AsyncOperation();
        }

        // The files in the path's folder whose name without extension is the path's last part.
        static List<string> FindFiles(string path)
        {
            var found = new List<string>();
            string full = Path.Combine(Player.ResourcesFolder, path);
            string dir = Path.GetDirectoryName(full), stem = Path.GetFileName(full);
            if (string.IsNullOrEmpty(stem) || !Directory.Exists(dir)) return found;
            foreach (string f in Directory.GetFiles(dir))
                if (Path.GetFileNameWithoutExtension(f) == stem && !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) found.Add(f);
            found.Sort(StringComparer.Ordinal);
            return found;
        }

        static bool IsImage(string file)
        {
            return Array.IndexOf(imageExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0;
        }

        // An image is a Texture2D (its main asset) or a Sprite; any other file is a TextAsset.
        static Object AssetOf(string file, Type type)
        {
            Type kind;
            if (IsImage(file)) kind = type.IsAssignableFrom(typeof(Texture2D)) ? typeof(Texture2D) : type.IsAssignableFrom(typeof(Sprite)) ? typeof(Sprite) : null;
            else kind = type.IsAssignableFrom(typeof(TextAsset)) ? typeof(TextAsset) : null;
            if (kind == null) return null;
            string key = kind.Name + "|" + Path.GetFullPath(file);
            if (cache.TryGetValue(key, out Object a)) return a;
            string name = Path.GetFileNameWithoutExtension(file);
            if (kind == typeof(TextAsset)) a = new TextAsset(File.ReadAllBytes(file)) { name = name };
            else
            {
                Texture2D tex = ImageTexture(file, name);
                a = kind == typeof(Texture2D) ? tex : Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                a.name = name;
            }
            cache[key] = a;
            return a;
        }

        // A blank texture of the image's size (read from a PNG header; other images count as 100x100).
        static Texture2D ImageTexture(string file, string name)
        {
            int w = 100, h = 100;
            using (FileStream s = File.OpenRead(file))
            {
                var head = new byte[24];
                if (s.Read(head, 0, 24) == 24 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G')
                {
                    w = head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19];
                    h = head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23];
                }
            }
            return new Texture2D(w, h) { name = name };
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public byte[] bytes { get { return data; } }
        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }
        public override string ToString() { return text; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Color[] GetPixels() { return new Color[width * height]; }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) { return new Color[blockWidth * blockHeight]; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }   // in pixels from the rect's bottom-left corner
        public float pixelsPerUnit { get; private set; }

        // Local bounds in world units, centred by the pivot.
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                Vector3 centre = new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(centre, size);
            }
        }

        // pivot is given as a fraction of the rect (0..1), as in the engine.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
            };
        }
    }
}
