// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour and EventSystem (selection and the graphic raycast), written from what src/ calls.
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        private static EventSystem s_Current;
        private GameObject selected;
        private bool selecting;

        public int pixelDragThreshold = 10;

        // Unity finds the scene's EventSystem; one is made on first use when the scene has none.
        public static EventSystem current
        {
            get
            {
                if (s_Current == null)
                {
                    s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                }
                return s_Current;
            }
        }

        public GameObject currentSelectedGameObject => selected;

        private void OnEnable()
        {
            if (s_Current == null)
            {
                s_Current = this;
            }
        }

        private void OnDisable()
        {
            if (s_Current == this)
            {
                s_Current = null;
            }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selecting || selected == this.selected)
            {
                return;
            }
            selecting = true;
            var data = new BaseEventData(this);
            ExecuteEvents.Execute(this.selected, data, ExecuteEvents.deselectHandler);
            this.selected = selected;
            ExecuteEvents.Execute(selected, data, ExecuteEvents.selectHandler);
            selecting = false;
        }

        // The graphics under the screen point (screen space = world space), topmost first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<(Graphic g, int order, List<int> path)>();
            foreach (Graphic g in Graphic.Registered())
            {
                if (g.raycastTarget && g.IsActive() && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, null)
                    && PassesFilters(g.transform, eventData.position, out int order))
                {
                    hits.Add((g, order, DrawPath(g.transform)));
                }
            }
            // Different roots with the same sorting order: the one created later is drawn on top.
            GameObject[] objects = null;
            hits.Sort((a, b) => a.order != b.order ? b.order.CompareTo(a.order)
                : a.path[0] != b.path[0] ? -a.path[0].CompareTo(b.path[0])
                : a.g.transform.root == b.g.transform.root ? -ComparePaths(a.path, b.path)
                : Array.IndexOf(objects ??= Player.Objects, b.g.transform.root.gameObject).CompareTo(Array.IndexOf(objects, a.g.transform.root.gameObject)));
            foreach (var h in hits)
            {
                raycastResults.Add(new RaycastResult { gameObject = h.g.gameObject });
            }
        }

        // Walks up like Unity's Graphic.Raycast: a CanvasGroup that blocks no raycasts, or a mask the
        // point lies outside of, hides the graphic. The order is the sorting order of the nearest
        // overriding canvas, else of the root canvas.
        private static bool PassesFilters(Transform t, Vector2 point, out int order)
        {
            bool groupsChecked = false;
            Canvas sorting = null, root = null;
            for (; t != null; t = t.parent)
            {
                foreach (Component c in t.GetComponents<Component>())
                {
                    if (c is CanvasGroup cg && !groupsChecked && cg.enabled)
                    {
                        if (!cg.blocksRaycasts)
                        {
                            order = 0;
                            return false;
                        }
                        groupsChecked |= cg.ignoreParentGroups;
                    }
                    else if ((c is Mask || c is RectMask2D) && ((Behaviour)c).enabled
                        && !RectTransformUtility.RectangleContainsScreenPoint(t as RectTransform, point, null))
                    {
                        order = 0;
                        return false;
                    }
                    else if (c is Canvas canvas && canvas.enabled)
                    {
                        root = canvas;
                        if (sorting == null && canvas.overrideSorting)
                        {
                            sorting = canvas;
                        }
                    }
                }
            }
            order = (sorting ?? root)?.sortingOrder ?? 0;
            return true;
        }

        private static List<int> DrawPath(Transform t)
        {
            var path = new List<int>();
            for (; t != null; t = t.parent)
            {
                path.Insert(0, t.GetSiblingIndex());
            }
            return path;
        }

        // Depth-first draw order: a parent before its children, earlier siblings before later ones.
        private static int ComparePaths(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++)
            {
                if (a[i] != b[i])
                {
                    return a[i].CompareTo(b[i]);
                }
            }
            return a.Count.CompareTo(b.Count);
        }
    }
}
