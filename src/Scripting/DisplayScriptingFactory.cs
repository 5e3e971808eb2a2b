/*
 * Pools page, case and bubble widgets behind static methods on a single scene instance. The Get
 * methods pop a pooled object, or instantiate the prefab when the stack is empty, and leave
 * parenting and activation to the caller. The Return methods deactivate the object, move it under
 * the factory and push it for reuse. Display shows or hides the whole scripting canvas. Every
 * static member reads Instance, so a factory must have run Awake before any of them is called.
 */
using System.Collections;
using System.Collections.Generic;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization.Script;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Scripting
{
    public class DisplayScriptingFactory : MonoBehaviour
    {
        [SerializeField]
        private DisplayScriptingPage pagePrefab;
        [SerializeField]
        private DisplayScriptingCase casePrefab;
        [SerializeField]
        private DisplayScriptingBubble bubblePrefab;
        /// <summary>
        /// Set by the first factory to wake; the static Get, Return and Display methods all go
        /// through it.
        /// </summary>
        public static DisplayScriptingFactory Instance;

        /// <summary>
        /// These are LIFO pools of inactive widgets, so the most recently returned object is handed
        /// out first.
        /// </summary>
        private Stack<DisplayScriptingCase> cases;
        private Stack<DisplayScriptingBubble> bubbles;
        private Stack<DisplayScriptingPage> pages;

        [SerializeField]
        private CanvasGroup canvas;

        void Awake()
        {
            // A second factory destroys its own game object at once and leaves Instance pointing
            // at the first.
            if (DisplayScriptingFactory.Instance != null)
            {
                DestroyImmediate(gameObject);
            }
            else
            {
                DisplayScriptingFactory.Instance = this;
            }

            cases = new Stack<DisplayScriptingCase>();
            bubbles = new Stack<DisplayScriptingBubble>();
            pages = new Stack<DisplayScriptingPage>();
        }

        public static DisplayScriptingPage GetPage()
        {
            if (DisplayScriptingFactory.Instance.pages.Count > 0)
            {
                return DisplayScriptingFactory.Instance.pages.Pop();
            }
            // No parent is given, so the caller must SetParent the new object.
            return Instantiate(DisplayScriptingFactory.Instance.pagePrefab);
        }
        public static void ReturnPage(DisplayScriptingPage p)
        {
            p.gameObject.SetActive(false);
            // Reparenting takes the widget out of its manager's layout and sibling numbering while
            // it sits in the pool.
            p.transform.SetParent(DisplayScriptingFactory.Instance.transform);
            DisplayScriptingFactory.Instance.pages.Push(p);
        }
        public static DisplayScriptingCase GetCase()
        {
            if (DisplayScriptingFactory.Instance.cases.Count > 0)
            {
                return DisplayScriptingFactory.Instance.cases.Pop();
            }
            return Instantiate(DisplayScriptingFactory.Instance.casePrefab);
        }
        public static void ReturnCase(DisplayScriptingCase c)
        {
            c.gameObject.SetActive(false);
            c.transform.SetParent(DisplayScriptingFactory.Instance.transform);
            DisplayScriptingFactory.Instance.cases.Push(c);
        }
        public static DisplayScriptingBubble GetBubble()
        {
            if (DisplayScriptingFactory.Instance.bubbles.Count > 0)
            {
                return DisplayScriptingFactory.Instance.bubbles.Pop();
            }
            return Instantiate(DisplayScriptingFactory.Instance.bubblePrefab);
        }
        public static void ReturnBubble(DisplayScriptingBubble b)
        {
            b.gameObject.SetActive(false);
            b.transform.SetParent(DisplayScriptingFactory.Instance.transform);
            DisplayScriptingFactory.Instance.bubbles.Push(b);
        }

        /// <summary>
        /// Alpha, interactable and blocksRaycasts are switched together, so a hidden canvas neither
        /// shows nor catches clicks.
        /// </summary>
        public static void Display(bool On)
        {
            Instance.canvas.alpha = On ? 1 : 0;
            Instance.canvas.interactable = On;
            Instance.canvas.blocksRaycasts = On;
        }
    }
}
