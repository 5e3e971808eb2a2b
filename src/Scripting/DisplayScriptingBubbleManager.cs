/*
 * Keeps a list of bubble rows in step with a frame's list of BubbleScript objects, taking rows
 * from DisplayScriptingFactory and returning them to it. Hydrate must run before AddNewBubble,
 * because it stores the list that new scripts are appended to. That list is the caller's own, so
 * additions and removals change it directly.
 */
using PELVOTIX.Serialization;
using PELVOTIX.Serialization.Script;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PELVOTIX.Scripting {
    public class DisplayScriptingBubbleManager : MonoBehaviour {

        List<DisplayScriptingBubble> bubbles;
        List<BubbleScript> scripts;

        private void Awake() {
            bubbles = new List<DisplayScriptingBubble>();
        }

        public void Hydrate(List<BubbleScript> bubbleScripts) {
            scripts = bubbleScripts;

            int nbNeeded = bubbleScripts.Count;
            // Each new row is parented last and then moved up one place, ahead of the child that
            // was last before it.
            while (bubbles.Count < nbNeeded) {
                DisplayScriptingBubble newBubble = DisplayScriptingFactory.GetBubble();
                bubbles.Add(newBubble);
                newBubble.transform.SetParent(transform, false);
                newBubble.transform.localScale = Vector3.one;
                newBubble.gameObject.SetActive(true);
                newBubble.transform.SetSiblingIndex(newBubble.transform.GetSiblingIndex() - 1);
            }

            // Walks from the end so that RemoveAt does not shift rows still to be visited; rows
            // beyond the script count go back to the factory.
            for (int i = bubbles.Count - 1; i >= 0; --i) {
                DisplayScriptingBubble bubble = bubbles[i];
                if (i >= nbNeeded) {
                    DisplayScriptingFactory.ReturnBubble(bubble);
                    bubbles.RemoveAt(i);
                }
                else {
                    bubble.Hydrate(bubbleScripts[i]);
                    bubble.SetDeleteCallback(RemoveBubble);
                }
            }
        }

        public void AddNewBubble() {
            DisplayScriptingBubble newbie = DisplayScriptingFactory.GetBubble();
            bubbles.Add(newbie);
            BubbleScript script = new BubbleScript();
            // Numbered from the row count after adding: with three rows already present, the new
            // bubble gets 4.
            script.number = bubbles.Count;
            script.idCharacter = Guid.Empty;
            script.text = "";
            scripts.Add(script);

            newbie.transform.SetParent(transform, false);
            newbie.transform.SetSiblingIndex(newbie.transform.GetSiblingIndex() - 1);
            newbie.Hydrate(script);
            newbie.gameObject.SetActive(true);
            newbie.transform.localScale = Vector3.one;
            newbie.SetDeleteCallback(RemoveBubble);
        }

        public void RemoveBubble(DisplayScriptingBubble sb) {
            scripts.Remove(sb.Retrieve());
            bubbles.Remove(sb);
            DisplayScriptingFactory.ReturnBubble(sb);
            RefreshIds();
        }

        /// <summary>
        /// Numbers follow the rows' order among their siblings, starting at 1.
        /// </summary>
        public void RefreshIds() {
            foreach (var bubble in bubbles) {
                bubble.OnUpdateId(bubble.transform.GetSiblingIndex() + 1);
            }
        }

        public void InsertBubble(int id, DisplayScriptingBubble existingBubble = null) {

        }


        /// <summary>
        /// Builds a fresh list in row order from each row's data object.
        /// </summary>
        public List<BubbleScript> Retrieve() {
            List<BubbleScript> retSc = new List<BubbleScript>();
            foreach (DisplayScriptingBubble bubble in bubbles) {
                retSc.Add(bubble.Retrieve());
            }
            return retSc;
        }
    }

}
