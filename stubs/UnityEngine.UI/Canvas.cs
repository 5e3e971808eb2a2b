// Stand-in for Unity's Canvas, CanvasGroup and RectTransformUtility (screen space = world space here), written from what src/ calls.
using UnityEngine.UI;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public int sortingOrder;
        public bool overrideSorting;
        public float scaleFactor = 1f;

        // The outermost canvas above (or this one).
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null)
                    {
                        root = c;
                    }
                }
                return root;
            }
        }

        // Unity rebuilds layout and geometry of every canvas; here that is the layout.
        public static void ForceUpdateCanvases() => LayoutGroup.ArrangeAll();
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }

    public static class RectTransformUtility
    {
        // The screen point in the rect's local space, through the rect's inverse world matrix; the camera is not used.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return rect != null && ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
        }
    }
}
