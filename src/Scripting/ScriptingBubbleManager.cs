/*
 * Shows one pooled ScriptingBubble for each BubbleScript in a frame's bubble list and keeps that
 * list and the widget list parallel. Hydrate reuses, fetches or returns rows to match the list.
 * AddNewBubble appends a blank bubble to both lists, and RemoveBubble drops one from both and
 * renumbers the rest. Awake has to run first, because it creates the widget list.
 */
using System.Collections.Generic;
using PELVOTIX.Serialization.Script;
using UnityEngine;

namespace PELVOTIX.Scripting
{
    public class ScriptingBubbleManager : MonoBehaviour
    {
        private List<ScriptingBubble> bubbles;
        private List<BubbleScript> scripts;

        void Awake()
        {
            bubbles = new List<ScriptingBubble>();
        }


        public void Hydrate(List<BubbleScript> bubbleScripts)
        {
            // The caller's own list is kept, so additions and removals edit the frame's data
            // directly.
            scripts = bubbleScripts;
            int requested = bubbleScripts.Count;

            while (bubbles.Count < requested)
            {

                var sc = ScriptingFactory.GetBubble();
                bubbles.Add(sc);
                sc.gameObject.transform.SetParent(transform, false);
                sc.gameObject.transform.localScale = Vector3.one;
                sc.gameObject.SetActive(true);
                // SetParent put the row last; moving it up one place keeps whatever child was
                // already last at the end.
                sc.gameObject.transform.SetSiblingIndex(sc.gameObject.transform.GetSiblingIndex() - 1);

            }

            // Walks backwards so RemoveAt leaves unvisited indices valid; surplus rows go back to
            // the factory pool.
            for (int i = bubbles.Count - 1; i >= 0; i--)
            {
                ScriptingBubble sb = bubbles[i];
                if (i >= requested)
                {
                    ScriptingFactory.ReturnBubble(sb);
                    bubbles.RemoveAt(i);
                    continue;
                }

                sb.Hydrate(bubbleScripts[i]);
                sb.SetDeleteCallback(RemoveBubble);
            }
        }

        public void AddNewBubble()
        {
            var sb = ScriptingFactory.GetBubble();
            bubbles.Add(sb);
            BubbleScript b = new BubbleScript();
            // Counted after adding, so the third row gets number 3.
            b.number = bubbles.Count;
            b.idCharacter = new System.Guid();
            b.text = "";
            scripts.Add(b);
            sb.gameObject.transform.SetParent(transform, false);
            sb.gameObject.transform.SetSiblingIndex(sb.gameObject.transform.GetSiblingIndex() - 1);
            sb.Hydrate(b);
            sb.gameObject.SetActive(true);
            sb.gameObject.transform.localScale = Vector3.one;
            sb.SetDeleteCallback(RemoveBubble);
        }

        public void RemoveBubble(ScriptingBubble sb)
        {

            scripts.Remove(sb.Retrieve());
            bubbles.Remove(sb);
            ScriptingFactory.ReturnBubble(sb);
            // The removed row is already parented under the factory, so numbering follows only the
            // remaining siblings.
            RefreshIds();
        }

        public void RefreshIds()
        {
            foreach (var sb in bubbles)
            {

                // Sibling index 0 becomes 1; any other children placed before the rows shift these
                // numbers too.
                sb.OnUpdateId(sb.gameObject.transform.GetSiblingIndex()+ 1);
            }
        }


        public void InsertBubble(int id, ScriptingBubble existingBubble = null)
        {

        }

        /// <summary>
        /// Builds a new list on each call, in widget-list order, from each row's bound
        /// BubbleScript.
        /// </summary>
        public List<BubbleScript> Retrieve()
        {
            List<BubbleScript> s = new List<BubbleScript>();
            foreach (ScriptingBubble sc in bubbles)
            {
                s.Add(sc.Retrieve());
            }
            return s;
        }
    }
}
