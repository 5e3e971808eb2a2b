// Stand-in for Unity's Transform and RectTransform (parenting, sibling order, TRS geometry, anchors), written from what src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 lp;
        internal Quaternion lr = new Quaternion(0f, 0f, 0f, 1f);
        internal Vector3 ls = new Vector3(1f, 1f, 1f);
        bool changed = true;

        internal Transform() { }

        internal virtual Vector3 GetLocalPosition() => lp;
        internal virtual void SetLocalPosition(Vector3 v) => lp = v;

        internal virtual void CopyGeometry(Transform src)
        {
            lp = src.lp;
            lr = src.lr;
            ls = src.ls;
        }

        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static float Div(float a, float b) => b == 0f ? 0f : a / b;
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z));

        public Vector3 localPosition { get => GetLocalPosition(); set { SetLocalPosition(value); Changed(); } }
        public Quaternion localRotation { get => lr; set { lr = value; Changed(); } }
        public Vector3 localScale { get => ls; set { ls = value; Changed(); } }

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT == null ? lr : parentT.rotation * lr;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 lossyScale => parentT == null ? ls : Mul(parentT.lossyScale, ls);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = localPosition + lr * Mul(ls, p);
            return parentT == null ? q : parentT.TransformPoint(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = parentT == null ? p : parentT.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(lr) * (q - localPosition), ls);
        }

        public Vector3 InverseTransformVector(Vector3 v)
        {
            Vector3 q = parentT == null ? v : parentT.InverseTransformVector(v);
            return Div(Quaternion.Inverse(lr) * q, ls);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Rotate(Vector3 axis, float angle)
        {
            float half = angle * (float)Math.PI / 360f, len = (float)Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            if (len > 0f)
            {
                float s = (float)Math.Sin(half) / len;
                localRotation = lr * new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
            }
        }

        public void Translate(Vector3 translation) => position += TransformDirection(translation);

        public bool hasChanged { get => changed; set => changed = value; }

        internal void Changed()
        {
            changed = true;
            foreach (Transform c in children)
            {
                c.Changed();
            }
        }

        public Transform parent { get => parentT; set => SetParent(value, true); }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentT != null)
                {
                    t = t.parentT;
                }
                return t;
            }
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT)
            {
                return;
            }
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogError("Cannot set the parent of a Transform to itself or one of its children.");
                return;
            }
            bool was = go.activeInHierarchy;
            Vector3 wp = position, wsc = lossyScale;
            Quaternion wr = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                lr = p == null ? wr : Quaternion.Inverse(p.rotation) * wr;
                ls = p == null ? wsc : Div(wsc, p.lossyScale);
                position = wp;
            }
            Changed();
            Player.HierarchyChanged(go, was);
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentT)
            {
                if (t == p)
                {
                    return true;
                }
            }
            return false;
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// A root transform always reports 0 here, while Unity returns its place among the scene's
        /// root objects.
        /// </summary>
        public int GetSiblingIndex() => parentT == null ? 0 : parentT.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // Calls on a root transform do nothing here, whereas Unity reorders the scene's root
            // objects.
            if (parentT != null)
            {
                List<Transform> list = parentT.children;
                list.Remove(this);
                list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
            }
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.children.Find(c => c.go.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        /// <summary>
        /// The children are copied first, so reparenting during a foreach still visits every
        /// original child; Unity's enumerator reads children by index live, so removing one while
        /// looping skips the next.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        Vector2 amin = new Vector2(0.5f, 0.5f), amax = new Vector2(0.5f, 0.5f), ap, sd = new Vector2(100f, 100f), pv = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        // Turns a GameObject's Transform into a RectTransform (AddComponent<RectTransform>).
        internal static RectTransform Replace(Transform old)
        {
            var rt = new RectTransform { go = old.go, parentT = old.parentT, lr = old.lr, ls = old.ls };
            if (old.parentT != null)
            {
                old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
            }
            foreach (Transform c in old.children)
            {
                c.parentT = rt;
                rt.children.Add(c);
            }
            rt.SetLocalPosition(old.lp);
            old.go.components[0] = rt;
            old.destroyed = true;
            return rt;
        }

        internal override void CopyGeometry(Transform src)
        {
            base.CopyGeometry(src);
            if (src is RectTransform r)
            {
                amin = r.amin;
                amax = r.amax;
                ap = r.ap;
                sd = r.sd;
                pv = r.pv;
            }
        }

        Vector2 ParentSize() => parentT is RectTransform p ? p.Size() : Vector2.zero;

        Vector2 Size()
        {
            Vector2 ps = ParentSize();
            return new Vector2(ps.x * (amax.x - amin.x) + sd.x, ps.y * (amax.y - amin.y) + sd.y);
        }

        // The point of the parent's rect that anchoredPosition is measured from.
        Vector2 AnchorReference()
        {
            if (!(parentT is RectTransform p))
            {
                return Vector2.zero;
            }
            Rect r = p.rect;
            return new Vector2(r.x + r.width * (amin.x + (amax.x - amin.x) * pv.x), r.y + r.height * (amin.y + (amax.y - amin.y) * pv.y));
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 a = AnchorReference();
            return new Vector3(a.x + ap.x, a.y + ap.y, lp.z);
        }

        internal override void SetLocalPosition(Vector3 v)
        {
            Vector2 a = AnchorReference();
            ap = new Vector2(v.x - a.x, v.y - a.y);
            lp = new Vector3(0f, 0f, v.z);
        }

        public Rect rect
        {
            get
            {
                Vector2 s = Size();
                return new Rect(-pv.x * s.x, -pv.y * s.y, s.x, s.y);
            }
        }

        public Vector2 anchorMin { get => amin; set { amin = value; Changed(); } }
        public Vector2 anchorMax { get => amax; set { amax = value; Changed(); } }
        public Vector2 anchoredPosition { get => ap; set { ap = value; Changed(); } }
        public Vector2 sizeDelta { get => sd; set { sd = value; Changed(); } }
        public Vector2 pivot { get => pv; set { pv = value; Changed(); } }

        public Vector3 anchoredPosition3D
        {
            get => new Vector3(ap.x, ap.y, lp.z);
            set
            {
                ap = new Vector2(value.x, value.y);
                lp = new Vector3(0f, 0f, value.z);
                Changed();
            }
        }

        public Vector2 offsetMin
        {
            get => new Vector2(ap.x - sd.x * pv.x, ap.y - sd.y * pv.y);
            set
            {
                Vector2 d = value - offsetMin;
                sd -= d;
                ap += new Vector2(d.x * (1f - pv.x), d.y * (1f - pv.y));
                Changed();
            }
        }

        public Vector2 offsetMax
        {
            get => new Vector2(ap.x + sd.x * (1f - pv.x), ap.y + sd.y * (1f - pv.y));
            set
            {
                Vector2 d = value - offsetMax;
                sd += d;
                ap += new Vector2(d.x * pv.x, d.y * pv.y);
                Changed();
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = ParentSize();
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size - ps.x * (amax.x - amin.x), sd.y) : new Vector2(sd.x, size - ps.y * (amax.y - amin.y));
        }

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
            for (int i = 0; i < 4; i++)
            {
                corners[i] = TransformPoint(corners[i]);
            }
        }
    }
}
