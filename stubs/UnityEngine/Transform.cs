// Stand-in for the Unity engine (not rebuilt): Transform and RectTransform.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Transforms form a tree through parentTransform and children, and world position and rotation
    /// are worked out on each read by walking up the parents. SetParent snapshots activation before
    /// the move and applies it after, so moving under an inactive parent fires OnDisable.
    /// RectTransform derives its local position from the anchors, the pivot and the parent's rect,
    /// and a root canvas is sized to the screen.
    /// </summary>
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPositionValue;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = Vector3.one;

        public virtual Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }
        public Quaternion localRotation { get => localRotationValue; set => localRotationValue = value; }
        public Vector3 localScale { get => localScaleValue; set => localScaleValue = value; }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Transform parent { get => parentTransform; set => SetParent(value); }
        public Transform root => parentTransform == null ? this : parentTransform.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// Scales are multiplied per axis and parent rotation is ignored, so under a rotated parent
        /// with non-uniform scale this differs from Unity, which takes the rotation into account.
        /// </summary>
        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.Euler(eulers);
            else rotation = Quaternion.Euler(eulers) * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }
        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform) return;
            for (var t = newParent; t != null; t = t.parentTransform) if (t == this) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            var before = gameObject.Snapshot();
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
            }
            GameObject.ApplyActivation(before);
        }

        List<Transform> Siblings => parentTransform?.children;
        /// <summary>
        /// A root transform is left where it is, and GetSiblingIndex gives 0 for it, while Unity
        /// reorders and indexes root objects within the scene.
        /// </summary>
        public void SetAsFirstSibling() { var s = Siblings; if (s == null) return; s.Remove(this); s.Insert(0, this); }
        public void SetAsLastSibling() { var s = Siblings; if (s == null) return; s.Remove(this); s.Add(this); }
        public int GetSiblingIndex() => Siblings?.IndexOf(this) ?? 0;

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                t = t.children.FirstOrDefault(c => c.gameObject.name == part && !c.destroyed);
                if (t == null) return null;
            }
            return t;
        }

        // Walks the children by index, as Unity does: a child removed during the walk shifts the rest.
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }

        internal virtual void TakeOver(Transform old)
        {
            parentTransform = old.parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (var c in children) c.parentTransform = this;
            localPositionValue = old.localPositionValue;
            localRotationValue = old.localRotationValue;
            localScaleValue = old.localScaleValue;
            old.MarkDestroyed();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100, 100);

        bool IsRootCanvas => GetComponent<Canvas>() != null && !(parentTransform is RectTransform);
        Vector2 ParentSize => parentTransform is RectTransform p ? p.rect.size : Vector2.zero;

        public Rect rect
        {
            get
            {
                // A root canvas takes the full screen size here, with no CanvasScaler scale factor
                // applied as in Unity.
                Vector2 size = IsRootCanvas ? new Vector2(Screen.width, Screen.height)
                    : Vector2.Scale(ParentSize, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 AnchorReference
        {
            get
            {
                if (!(parentTransform is RectTransform p)) return Vector2.zero;
                var r = p.rect;
                var mid = new Vector2(Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
                return r.min + Vector2.Scale(r.size, mid);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                if (IsRootCanvas) return new Vector3(Screen.width * pivot.x, Screen.height * pivot.y, 0);
                var p = AnchorReference + anchoredPosition;
                return new Vector3(p.x, p.y, localPositionValue.z);
            }
            set
            {
                if (IsRootCanvas) return;
                anchoredPosition = new Vector2(value.x, value.y) - AnchorReference;
                localPositionValue.z = value.z;
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        // The rectangle in world (screen) space, without rotation.
        internal Rect WorldRect
        {
            get
            {
                var r = rect;
                var s = lossyScale;
                var p = position;
                return new Rect(p.x + r.x * s.x, p.y + r.y * s.y, r.width * s.x, r.height * s.y);
            }
        }

        internal override void TakeOver(Transform old)
        {
            var world = old.localPositionValue;
            base.TakeOver(old);
            anchoredPosition = new Vector2(world.x, world.y);
        }
    }
}
