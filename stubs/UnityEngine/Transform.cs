// Stand-in for Unity's Transform and RectTransform: a real parent/child tree with local position/rotation/scale and the
// world values derived from it (no shear: a parent's scale applies per axis), and a RectTransform whose rect and
// anchoredPosition follow its anchors, pivot and sizeDelta inside the parent's rect.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return parentTransform == null ? m_LocalPosition : parentTransform.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? m_LocalRotation : parentTransform.rotation * m_LocalRotation; }
            set { m_LocalRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return parentTransform == null ? m_LocalScale : Vector3.Scale(parentTransform.lossyScale, m_LocalScale); }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return parentTransform == null ? v : parentTransform.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            return InverseScale(Quaternion.Inverse(m_LocalRotation) * (v - m_LocalPosition), m_LocalScale);
        }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public Vector3 TransformVector(Vector3 v) { return rotation * Vector3.Scale(lossyScale, v); }
        public Vector3 InverseTransformVector(Vector3 v) { return InverseScale(Quaternion.Inverse(rotation) * v, lossyScale); }

        static Vector3 InverseScale(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
        }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
        }

        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
        public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;
        }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) { m_LocalRotation = m_LocalRotation * q; }
            else { rotation = q * rotation; }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) { m_LocalRotation = m_LocalRotation * q; }
            else { rotation = q * rotation; }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        /// <summary>
        /// Both Transform overloads throw NullReferenceException on a null target, through
        /// target.position; Unity's skip the call when the target is null.
        /// </summary>
        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 0f) { rotation = Quaternion.LookRotation(d, worldUp); }
        }

        public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentTransform != null) { t = t.parentTransform; }
                return t;
            }
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTransform)) { return; }
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogError("SetParent: '" + name + "' cannot become a child of its own descendant '" + p.name + "'");
                return;
            }
            // Unity sends OnTransformParentChanged and OnTransformChildrenChanged after a
            // reparent; this method sends neither itself, and calls EngineHost.RefreshTree only
            // when activeInHierarchy changed.
            bool wasActive = go.activeInHierarchy;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            if (parentTransform != null) { parentTransform.RemoveChild(this); }
            parentTransform = p;
            if (p != null) { p.children.Add(this); }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                m_LocalScale = p == null ? scale : InverseScale(scale, p.lossyScale);
            }
            if (wasActive != go.activeInHierarchy) { EngineHost.RefreshTree(go); }
        }

        internal void RemoveChild(Transform child)
        {
            children.RemoveAll(c => ReferenceEquals(c, child));
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
            {
                if (ReferenceEquals(t, p)) { return true; }
            }
            return false;
        }

        public int childCount { get { return children.Count; } }
        /// <summary>
        /// An index outside 0..childCount-1 throws List's ArgumentOutOfRangeException here; Unity
        /// throws a UnityException ("Transform child out of bounds") instead.
        /// </summary>
        public Transform GetChild(int index) { return children[index]; }
        /// <summary>
        /// The enumerator walks a copy of children taken when it starts; Unity's reads childCount
        /// and GetChild afresh on each step, so reparenting children inside a foreach skips some
        /// there but not here.
        /// </summary>
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        // A direct child by name, or a path of names ("a/b/c") down the tree; inactive children too.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children)
                {
                    if (c.name == part) { next = c; break; }
                }
                if (next == null) { return null; }
                t = next;
            }
            return t;
        }

        /// <summary>
        /// For a root, Unity gives its index among the scene's root objects and SetSiblingIndex
        /// reorders them; here a root always reads 0 and SetSiblingIndex leaves it as it is.
        /// </summary>
        public int GetSiblingIndex() { return parentTransform == null ? 0 : parentTransform.children.IndexOf(this); }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) { return; }
            List<Transform> list = parentTransform.children;
            parentTransform.RemoveChild(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        // AddComponent<RectTransform> on a plain object: the Transform is swapped for a RectTransform in place.
        internal void BecomeRect()
        {
            RectTransform r = new RectTransform();
            r.m_LocalPosition = m_LocalPosition;
            r.m_LocalRotation = m_LocalRotation;
            r.m_LocalScale = m_LocalScale;
            r.parentTransform = parentTransform;
            r.children = children;
            r.go = go;
            foreach (Transform c in children) { c.parentTransform = r; }
            if (parentTransform != null)
            {
                List<Transform> siblings = parentTransform.children;
                siblings[siblings.FindIndex(c => ReferenceEquals(c, this))] = r;
            }
            go.ReplaceTransform(r);
            List<Component> all = EngineHost.components;
            all[all.FindIndex(c => ReferenceEquals(c, this))] = r;
            isDestroyed = true;
        }
    }

    public sealed class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f);

        internal RectTransform()
        {
        }

        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }

        // In this object's local space, with the pivot at the origin.
        public Rect rect
        {
            get
            {
                Rect p = ParentRect();
                float w = p.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = p.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        // The pivot's position relative to the anchor reference point (the anchors interpolated by the pivot).
        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 r = AnchorReference();
                return new Vector2(localPosition.x - r.x, localPosition.y - r.y);
            }
            set
            {
                Vector2 r = AnchorReference();
                localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z);
            }
        }

        Rect ParentRect()
        {
            RectTransform p = parentTransform as RectTransform;
            return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
        }

        Vector2 AnchorReference()
        {
            Rect p = ParentRect();
            float ax = Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x);
            float ay = Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y);
            return new Vector2(p.x + p.width * ax, p.y + p.height * ay);
        }
    }
}
