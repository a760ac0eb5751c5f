// Stand-in for the Unity engine, written from the game's calls: renderers, meshes, materials and canvas
// parts. They hold the values the game sets and reads; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        internal Material() { name = "Default-Material"; }
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
            floats = new Dictionary<string, float>(source.floats);
        }

        public Color color { get; set; } = Color.white;
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Vector2 mainTextureOffset { get; set; }
        public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
        public float GetFloat(string propertyName) => floats.TryGetValue(propertyName, out float v) ? v : 0f;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Vector3[] normals { get; set; } = new Vector3[0];

        /// <summary>
        /// Channels other than 0 are dropped here; Unity keeps them as the mesh's extra UV sets.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        public void Clear()
        {
            vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; normals = new Vector3[0];
        }
        /// <summary>
        /// Empty here; Unity recomputes the mesh's bounds from its vertices, and this stub keeps no
        /// bounds at all.
        /// </summary>
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;

        // As in the engine, reading mesh when none is set gives a new empty mesh.
        public Mesh mesh { get { return m_Mesh ?? (m_Mesh = new Mesh()); } set { m_Mesh = value; } }
        /// <summary>
        /// mesh and sharedMesh read the same field here, so reading mesh never duplicates an
        /// assigned mesh; Unity gives the filter its own copy on the first read of mesh.
        /// </summary>
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public struct SortingLayer
    {
        // The project's layer list is not here: every name the game gives becomes a layer, "Default" is 0.
        static readonly List<string> names = new List<string> { "Default" };

        public static int NameToID(string name)
        {
            int i = names.IndexOf(name ?? "");
            if (i < 0) { names.Add(name ?? ""); i = names.Count - 1; }
            return i;
        }
        public static string IDToName(int id) => IsValid(id) ? names[id] : "";
        public static bool IsValid(int id) => id >= 0 && id < names.Count;
    }

    public class Renderer : Component
    {
        Material m_Material;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }

        // The first read makes this renderer's own copy of the shared material, as in the engine.
        public Material material
        {
            get
            {
                if (m_Material == null)
                    m_Material = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
                return m_Material;
            }
            set { m_Material = value; sharedMaterial = value; }
        }
        public Material[] materials { get { return new[] { material }; } set { material = value.Length > 0 ? value[0] : null; } }

        public int sortingLayerID { get; set; }
        public string sortingLayerName { get { return SortingLayer.IDToName(sortingLayerID); } set { sortingLayerID = SortingLayer.NameToID(value); } }
        public int sortingOrder { get; set; }
        /// <summary>
        /// Zero-size box at the transform's position here; Unity gives the world-space box around
        /// what the renderer draws.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public void Clear() { }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class CanvasRenderer : Component { }
}
