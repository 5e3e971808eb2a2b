// Host-facing pointer for the stand-in: does what Unity's standalone input module does with the mouse (raycast, enter/exit, down/up/click, drag).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace StandIn
{
    public static class Pointer
    {
        private static PointerEventData data;
        private static readonly List<GameObject> hovered = new List<GameObject>();
        private static bool pressed;

        private static PointerEventData Data
        {
            get
            {
                if (data == null || data.eventSystem != EventSystem.current)
                {
                    data = new PointerEventData(EventSystem.current);
                    hovered.Clear();
                }
                return data;
            }
        }

        // The world (= screen) position of the centre of the object's rect.
        public static Vector2 Center(GameObject go)
        {
            var rt = go.transform as RectTransform;
            return rt == null ? (Vector2)go.transform.position : (Vector2)rt.TransformPoint(rt.rect.center);
        }

        // The single place where the pointer reaches Input: the position at once (handlers read
        // Input.mousePosition) and for the next frame, the button state from the next frame on.
        private static void SetInput(Vector2 position, PointerEventData.InputButton button, bool down)
        {
            Input.mousePosition = position;
            HostInput.SetMousePosition(position);
            HostInput.MouseButton((int)button, down);
        }

        // Moves the pointer: enter/exit, and drag while a button is held.
        public static void Move(Vector2 screenPos)
        {
            PointerEventData d = Data;
            d.position = screenPos;
            // The mouse axes follow the move at once, as a drag handler reads them.
            HostInput.SetMouseNow(screenPos, (int)d.button, pressed);
            SetInput(screenPos, d.button, pressed);
            GameObject over = Raycast(d);
            EnterExit(d, over);
            if (!pressed || d.pointerDrag == null)
            {
                return;
            }
            if (!d.dragging && (d.pressPosition - d.position).magnitude >= EventSystem.current.pixelDragThreshold)
            {
                ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.beginDragHandler);
                d.dragging = true;
            }
            if (d.dragging)
            {
                if (d.pointerPress != d.pointerDrag)
                {
                    ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler);
                    d.eligibleForClick = false;
                    d.pointerPress = null;
                }
                ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.dragHandler);
            }
        }

        // target, when given, takes the press wherever it is on screen (as Click(GameObject) does).
        public static void Down(Vector2 screenPos, PointerEventData.InputButton button = PointerEventData.InputButton.Left, GameObject target = null)
        {
            PointerEventData d = Data;
            d.button = button;
            d.pointerId = -1 - (int)button;
            d.position = screenPos;
            pressed = true;
            SetInput(screenPos, button, true);
            GameObject over = target != null ? target : Raycast(d);
            EnterExit(d, over);
            d.eligibleForClick = true;
            d.dragging = false;
            d.pressPosition = screenPos;
            DeselectIfOther(over);
            GameObject press = ExecuteEvents.ExecuteHierarchy(over, d, ExecuteEvents.pointerDownHandler)
                ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            d.clickCount = press != null && press == d.pointerPress ? d.clickCount + 1 : 1;
            d.pointerPress = press;
            d.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
        }

        public static void Up(Vector2 screenPos)
        {
            PointerEventData d = Data;
            if (d.position != screenPos)
            {
                Move(screenPos);
            }
            pressed = false;
            SetInput(screenPos, d.button, false);
            GameObject over = Raycast(d);
            ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler);
            GameObject click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            if (d.pointerPress == click && d.eligibleForClick)
            {
                ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerClickHandler);
            }
            d.eligibleForClick = false;
            d.pointerPress = null;
            if (d.pointerDrag != null && d.dragging)
            {
                ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.endDragHandler);
            }
            d.dragging = false;
            d.pointerDrag = null;
            EnterExit(d, over);
        }

        // A click at a screen point; returns the object that was hit. afterDown (e.g. one player-loop
        // frame) runs while the button is held, as a real press lasts at least a frame.
        public static GameObject Click(Vector2 screenPos, PointerEventData.InputButton button = PointerEventData.InputButton.Left, Action afterDown = null)
        {
            Down(screenPos, button);
            afterDown?.Invoke();
            Up(screenPos);
            return Data.pointerCurrentRaycast.gameObject;
        }

        // Clicks an object directly: pointer down, up and click go to the first handlers up from it,
        // wherever it is on screen. Returns the object that took the click, or null.
        public static GameObject Click(GameObject target, Action afterDown = null)
        {
            Vector2 pos = Center(target);
            var d = new PointerEventData(EventSystem.current) { position = pos, pressPosition = pos, eligibleForClick = true, clickCount = 1 };
            d.pointerCurrentRaycast = new RaycastResult { gameObject = target };
            SetInput(pos, d.button, true);
            DeselectIfOther(target);
            d.pointerPress = ExecuteEvents.ExecuteHierarchy(target, d, ExecuteEvents.pointerDownHandler);
            afterDown?.Invoke();
            SetInput(pos, d.button, false);
            ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler);
            return ExecuteEvents.ExecuteHierarchy(target, d, ExecuteEvents.pointerClickHandler);
        }

        // Press at from, move in steps to to, release; afterStep (e.g. one player-loop frame) runs after each event.
        public static void Drag(Vector2 from, Vector2 to, int steps, Action afterStep = null, GameObject target = null)
        {
            Down(from, target: target);
            afterStep?.Invoke();
            for (int i = 1; i <= Math.Max(1, steps); i++)
            {
                Move(Vector2.Lerp(from, to, i / (float)Math.Max(1, steps)));
                afterStep?.Invoke();
            }
            Up(to);
            afterStep?.Invoke();
        }

        // A press on anything but the selected object clears the selection (an input field ends its edit).
        private static void DeselectIfOther(GameObject pressed)
        {
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(pressed) != EventSystem.current.currentSelectedGameObject)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        private static GameObject Raycast(PointerEventData d)
        {
            var results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(d, results);
            d.pointerCurrentRaycast = results.Count > 0 ? results[0] : new RaycastResult();
            return d.pointerCurrentRaycast.gameObject;
        }

        // Exit for the objects left (up to the common ancestor), enter for the ones now under the pointer.
        private static void EnterExit(PointerEventData d, GameObject over)
        {
            if (over == d.pointerEnter && over != null)
            {
                return;
            }
            var now = new List<GameObject>();
            for (Transform t = over == null ? null : over.transform; t != null; t = t.parent)
            {
                now.Add(t.gameObject);
            }
            foreach (GameObject go in hovered.ToArray())
            {
                if (!now.Contains(go))
                {
                    hovered.Remove(go);
                    if (go != null)
                    {
                        ExecuteEvents.Execute(go, d, ExecuteEvents.pointerExitHandler);
                    }
                }
            }
            d.pointerEnter = over;
            foreach (GameObject go in now)
            {
                if (!hovered.Contains(go))
                {
                    hovered.Add(go);
                    ExecuteEvents.Execute(go, d, ExecuteEvents.pointerEnterHandler);
                }
            }
        }
    }
}
