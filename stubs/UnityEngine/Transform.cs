// Stand-in for Unity's engine (UnityEngine): the transform hierarchy, without rotation in the position math.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform theParent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;

        internal virtual void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localScale = other.localScale;
            localEulerAngles = other.localEulerAngles;
        }

        public Transform parent
        {
            get { return theParent; }
            // Passes false, so the local position is kept and the world position moves with the
            // new parent; Unity's parent setter keeps the world position instead, as SetParent(p,
            // true) does.
            set { SetParent(value, false); }
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var world = position;
            if (theParent != null) theParent.children.Remove(this);
            else Engine.roots.Remove(gameObject);
            bool was = gameObject.activeInHierarchy;
            theParent = newParent;
            if (newParent != null) newParent.children.Add(this);
            else if (gameObject.inScene) Engine.roots.Add(gameObject);
            if (newParent != null) gameObject.inScene = newParent.gameObject.inScene;
            if (worldPositionStays) position = world;
            if (!was && gameObject.activeInHierarchy) Engine.Activate(gameObject);
        }

        public Transform root { get { return theParent == null ? this : theParent.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        internal IEnumerable<Transform> Walk()
        {
            yield return this;
            foreach (var c in children.ToList())
                foreach (var t in c.Walk()) yield return t;
        }

        public Vector3 lossyScale
        {
            get { return theParent == null ? localScale : Vector3.Scale(theParent.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get { return theParent == null ? localPosition : theParent.TransformPoint(localPosition); }
            set { localPosition = theParent == null ? value : theParent.InverseTransformPoint(value); }
        }

        public Vector3 TransformPoint(Vector3 local) { return position + Vector3.Scale(lossyScale, local); }

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            var s = lossyScale;
            var d = world - position;
            return new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
        }

        public Vector3 eulerAngles
        {
            // Adds the parent's Euler angles axis by axis, which matches Unity's composed
            // rotations only for turns about a single axis.
            get { return theParent == null ? localEulerAngles : theParent.eulerAngles + localEulerAngles; }
            set { localEulerAngles = theParent == null ? value : value - theParent.eulerAngles; }
        }

        public Quaternion rotation
        {
            get { return Quaternion.Euler(eulerAngles); }
            set { eulerAngles = value.eulerAngles; }
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r)
            {
                sizeDelta = r.sizeDelta; anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot;
            }
        }

        RectTransform parentRect { get { return theParent as RectTransform; } }

        public Rect rect
        {
            get
            {
                var size = sizeDelta;
                if (parentRect != null) size += Vector2.Scale(anchorMax - anchorMin, parentRect.rect.size);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        // the point of the parent's rect that anchoredPosition is measured from
        Vector2 AnchorReference()
        {
            if (parentRect == null) return Vector2.zero;
            var p = parentRect.rect;
            var a = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
            return new Vector2(p.x + a.x * p.width, p.y + a.y * p.height);
        }

        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorReference(); }
            set { var r = AnchorReference(); localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { var a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                var d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }
    }
}
