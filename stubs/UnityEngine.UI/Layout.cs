// Stand-in for Unity's UnityEngine.UI layout (layout groups, LayoutElement, LayoutRebuilder), written from what src/ calls; the layout is a plain one.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
        public float preferredWidth = -1;
        public float preferredHeight = -1;
    }

    // Places the active children from the top-left corner, each at its preferred size (LayoutElement),
    // else at its current size; done every frame in LateUpdate and on Canvas.ForceUpdateCanvases.
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        private static readonly List<LayoutGroup> all = new List<LayoutGroup>();

        protected LayoutGroup()
        {
            Register();
        }

        protected virtual void OnEnable() => Register();

        private void Register()
        {
            if (!all.Contains(this))
            {
                all.Add(this);
            }
        }

        private void LateUpdate() => Arrange();

        // Outer groups first, so a group stretched by its parent lays out at its new size.
        internal static void ArrangeAll()
        {
            all.RemoveAll(g => g == null);
            var groups = all.FindAll(g => g.IsActive());
            groups.Sort((a, b) => Depth(a.transform).CompareTo(Depth(b.transform)));
            groups.ForEach(g => g.Arrange());
        }

        private static int Depth(Transform t)
        {
            int d = 0;
            for (; t.parent != null; t = t.parent)
            {
                d++;
            }
            return d;
        }

        protected Rect Area => ((RectTransform)transform).rect;

        protected List<RectTransform> Children()
        {
            var children = new List<RectTransform>();
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i) is RectTransform rt && rt.gameObject.activeSelf
                    && !(rt.GetComponent<LayoutElement>() is LayoutElement le && le.enabled && le.ignoreLayout))
                {
                    children.Add(rt);
                }
            }
            return children;
        }

        protected static Vector2 PreferredSize(RectTransform child)
        {
            Vector2 size = child.rect.size;
            if (child.GetComponent<LayoutElement>() is LayoutElement le && le.enabled)
            {
                size.x = le.preferredWidth >= 0 ? le.preferredWidth : size.x;
                size.y = le.preferredHeight >= 0 ? le.preferredHeight : size.y;
            }
            return size;
        }

        // Puts the child's rect at (x, y) down-right from the top-left corner, with the given size.
        protected static void Place(RectTransform child, float x, float y, Vector2 size)
        {
            child.anchorMin = new Vector2(0, 1);
            child.anchorMax = new Vector2(0, 1);
            child.sizeDelta = size;
            child.anchoredPosition = new Vector2(x + size.x * child.pivot.x, -y - size.y * (1 - child.pivot.y));
        }

        protected abstract void Arrange();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth = true;
        public bool childControlHeight = true;
        public bool childForceExpandWidth = true;
        public bool childForceExpandHeight = true;

        protected abstract int MainAxis { get; }

        // Along the main axis one after the other; across it, stretched when controlled and force-expanded.
        protected override void Arrange()
        {
            int main = MainAxis, cross = 1 - main;
            bool stretch = cross == 0 ? childControlWidth && childForceExpandWidth : childControlHeight && childForceExpandHeight;
            Vector2 area = Area.size;
            float position = 0;
            foreach (RectTransform child in Children())
            {
                Vector2 size = PreferredSize(child);
                if (stretch)
                {
                    size[cross] = area[cross];
                }
                Place(child, main == 0 ? position : 0, main == 1 ? position : 0, size);
                position += size[main] + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override int MainAxis => 0;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override int MainAxis => 1;
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;

        // Rows of cells, left to right then top to bottom, as many columns as fit the width.
        protected override void Arrange()
        {
            int columns = Mathf.Max(1, Mathf.FloorToInt((Area.width + spacing.x) / (cellSize.x + spacing.x)));
            List<RectTransform> children = Children();
            for (int i = 0; i < children.Count; i++)
            {
                Place(children[i], (i % columns) * (cellSize.x + spacing.x), (i / columns) * (cellSize.y + spacing.y), cellSize);
            }
        }
    }

    public static class LayoutRebuilder
    {
        // Unity only marks the layout dirty; the layout groups here lay out every frame anyway.
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
