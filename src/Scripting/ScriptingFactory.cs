/*
 * Pools page, case and bubble editor widgets behind static methods on one scene instance. The Get
 * methods pop a pooled object, or instantiate the prefab when the stack is empty, and the caller
 * then parents, activates and binds it. The Return methods deactivate the object, move it under
 * the factory and push it back. Every static method reads Instance, so the factory's Awake has to
 * run before any of them.
 */
using System.Collections;
using System.Collections.Generic;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.Serialization.Script;
using UnityEngine;
using UnityEngine.UI;
namespace PELVOTIX.Scripting
{
    public class ScriptingFactory : MonoBehaviour
    {
        [SerializeField]
        private ScriptingPage pagePrefab;
        [SerializeField]
        private ScriptingCase casePrefab;
        [SerializeField]
        private ScriptingBubble bubblePrefab;
        /// <summary>
        /// Holds the first factory to wake; any later one destroys its own game object.
        /// </summary>
        public static ScriptingFactory Instance;

        /// <summary>
        /// Last returned, first reused.
        /// </summary>
        private Stack<ScriptingCase> cases;
        private Stack<ScriptingBubble> bubbles;
        private Stack<ScriptingPage> pages;

        void Awake()
        {
            if (ScriptingFactory.Instance != null)
            {
                DestroyImmediate(gameObject);
            }
            else
            {
                ScriptingFactory.Instance = this;
            }

            cases = new Stack<ScriptingCase>();
            bubbles = new Stack<ScriptingBubble>();
            pages = new Stack<ScriptingPage>();
        }

        public static ScriptingPage GetPage()
        {
            if (ScriptingFactory.Instance.pages.Count > 0)
            {
                return ScriptingFactory.Instance.pages.Pop();
            }
            // Instantiated without a parent, so the caller has to reparent it.
            return Instantiate(ScriptingFactory.Instance.pagePrefab);
        }
        public static void ReturnPage(ScriptingPage p)
        {
            p.gameObject.SetActive(false);
            // Moving the page under the factory removes it from its manager's layout and sibling
            // numbering.
            p.transform.SetParent(ScriptingFactory.Instance.transform);
            ScriptingFactory.Instance.pages.Push(p);
        }
        public static ScriptingCase GetCase()
        {
            if (ScriptingFactory.Instance.cases.Count > 0)
            {
                return ScriptingFactory.Instance.cases.Pop();
            }
            return Instantiate(ScriptingFactory.Instance.casePrefab);
        }
        public static void ReturnCase(ScriptingCase c)
        {
            c.gameObject.SetActive(false);
            c.transform.SetParent(ScriptingFactory.Instance.transform);
            ScriptingFactory.Instance.cases.Push(c);
        }
        public static ScriptingBubble GetBubble()
        {
            if (ScriptingFactory.Instance.bubbles.Count > 0)
            {
                var b = ScriptingFactory.Instance.bubbles.Pop();
                // A pooled bubble re-reads the project's characters before reuse; a fresh instance
                // does this in its own Awake.
                b.InitDropDown();
                return b;
            }
            return Instantiate(ScriptingFactory.Instance.bubblePrefab);
        }
        public static void ReturnBubble(ScriptingBubble b)
        {
            b.gameObject.SetActive(false);
            b.transform.SetParent(ScriptingFactory.Instance.transform);
            ScriptingFactory.Instance.bubbles.Push(b);
        }
    } 
}
