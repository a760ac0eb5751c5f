// Stand-in for the Unity engine, written from the game's calls: Transform (hierarchy and local/world
// position, rotation, scale) and RectTransform (anchors, pivot and sizes as plain values).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        internal virtual Vector3 GetLocalPosition() { return lp; }
        internal virtual void SetLocalPosition(Vector3 v) { lp = v; }
        internal virtual void CopyLocal(Transform src) { lp = src.lp; lr = src.lr; ls = src.ls; }

        public Vector3 localPosition { get { return GetLocalPosition(); } set { SetLocalPosition(value); } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }
        public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return ReferenceEquals(parentT, null) ? localPosition : parentT.TransformPoint(localPosition); }
            set { localPosition = ReferenceEquals(parentT, null) ? value : parentT.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return ReferenceEquals(parentT, null) ? lr : parentT.rotation * lr; }
            set { lr = ReferenceEquals(parentT, null) ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        /// <summary>
        /// Component-wise product of the local scales, ignoring rotation; Unity's lossyScale also
        /// allows for rotated parents with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale { get { return ReferenceEquals(parentT, null) ? ls : Vector3.Scale(parentT.lossyScale, ls); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, lr, ls);
                return ReferenceEquals(parentT, null) ? local : parentT.localToWorldMatrix * local;
            }
        }
        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
        public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        // ---- hierarchy ----
        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (!ReferenceEquals(t.parentT, null)) t = t.parentT; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            for (Transform t = p; !ReferenceEquals(t, null); t = t.parentT)
                if (ReferenceEquals(t, this)) { Debug.LogError("Cannot parent a transform under itself."); return; }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            if (!ReferenceEquals(parentT, null)) parentT.children.Remove(this);
            parentT = p;
            if (!ReferenceEquals(p, null)) p.children.Add(this);
            if (worldPositionStays)
            {
                rotation = wr;
                if (!ReferenceEquals(p, null))
                {
                    Vector3 s = p.lossyScale;
                    ls = new Vector3(s.x != 0f ? ws.x / s.x : 0f, s.y != 0f ? ws.y / s.y : 0f, s.z != 0f ? ws.z / s.z : 0f);
                }
                else ls = ws;
                position = wp;
            }
            if (wasActive != gameObject.activeInHierarchy) GameObject.RefreshTree(gameObject);
        }

        public int GetSiblingIndex()
        {
            if (!ReferenceEquals(parentT, null)) return parentT.children.IndexOf(this);
            int i = 0;
            foreach (GameObject go in Player.objects)
            {
                if (go == gameObject) return i;
                if (!go.destroyed && ReferenceEquals(go.transform.parentT, null)) i++;
            }
            return 0;
        }
        public void SetSiblingIndex(int index)
        {
            // Root transforms keep their order here; Unity also reorders objects at the scene's
            // root.
            if (ReferenceEquals(parentT, null)) return;
            List<Transform> list = parentT.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children)
                    if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        /// <summary>
        /// Enumerates a copy of the child list taken at the start, so children added, removed or
        /// moved during the loop are not seen; Unity's enumerator reads the children by index as it
        /// goes.
        /// </summary>
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        Vector2 min = new Vector2(0.5f, 0.5f), max = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f);
        Vector2 size = new Vector2(100f, 100f), anchored;
        float z;

        public Vector2 anchorMin { get { return min; } set { min = value; } }
        public Vector2 anchorMax { get { return max; } set { max = value; } }
        public Vector2 pivot { get { return piv; } set { piv = value; } }
        public Vector2 sizeDelta { get { return size; } set { size = value; } }
        public Vector2 anchoredPosition { get { return anchored; } set { anchored = value; } }

        Rect ParentRect { get { return parentT is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f); } }

        // The point of the parent's rect that anchoredPosition is measured from.
        Vector2 AnchorPoint
        {
            get
            {
                Rect r = ParentRect;
                return new Vector2(r.x + r.width * Mathf.LerpUnclamped(min.x, max.x, piv.x),
                                   r.y + r.height * Mathf.LerpUnclamped(min.y, max.y, piv.y));
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 a = AnchorPoint;
            return new Vector3(a.x + anchored.x, a.y + anchored.y, z);
        }
        internal override void SetLocalPosition(Vector3 v)
        {
            Vector2 a = AnchorPoint;
            anchored = new Vector2(v.x - a.x, v.y - a.y);
            z = v.z;
        }
        internal override void CopyLocal(Transform src)
        {
            base.CopyLocal(src);
            if (src is RectTransform r) { min = r.min; max = r.max; piv = r.piv; size = r.size; anchored = r.anchored; z = r.z; }
        }

        public Rect rect
        {
            get
            {
                Rect p = ParentRect;
                float w = size.x + p.width * (max.x - min.x), h = size.y + p.height * (max.y - min.y);
                return new Rect(-piv.x * w, -piv.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get { return new Vector2(anchored.x - size.x * piv.x, anchored.y - size.y * piv.y); }
            set
            {
                Vector2 d = value - offsetMin;
                size = new Vector2(size.x - d.x, size.y - d.y);
                anchored = new Vector2(anchored.x + d.x * (1f - piv.x), anchored.y + d.y * (1f - piv.y));
            }
        }
        public Vector2 offsetMax
        {
            get { return new Vector2(anchored.x + size.x * (1f - piv.x), anchored.y + size.y * (1f - piv.y)); }
            set
            {
                Vector2 d = value - offsetMax;
                size = new Vector2(size.x + d.x, size.y + d.y);
                anchored = new Vector2(anchored.x + d.x * piv.x, anchored.y + d.y * piv.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float value)
        {
            Rect p = ParentRect;
            if (axis == Axis.Horizontal) size.x = value - p.width * (max.x - min.x);
            else size.y = value - p.height * (max.y - min.y);
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float value)
        {
            bool vertical = edge == Edge.Top || edge == Edge.Bottom;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchor = end ? 1f : 0f;
            if (vertical)
            {
                min.y = max.y = anchor;
                size.y = value;
                anchored.y = end ? -inset - value * (1f - piv.y) : inset + value * piv.y;
            }
            else
            {
                min.x = max.x = anchor;
                size.x = value;
                anchored.x = end ? -inset - value * (1f - piv.x) : inset + value * piv.x;
            }
        }

        /// <summary>
        /// A null or shorter-than-four array throws here; Unity logs an error and returns.
        /// </summary>
        public void GetLocalCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            Matrix4x4 m = localToWorldMatrix;
            for (int i = 0; i < 4; i++) corners[i] = m.MultiplyPoint3x4(corners[i]);
        }
    }
}
