/*
 * Keeps one pooled DisplayScriptingCase child for each FrameScript of the bound PageScript, in the
 * same order as script.frameScripts. Hydrate rebinds a whole page and reuses, fetches or returns
 * pooled cases as the frame count changes. AddNewCase and RemoveCase edit the frame list and the
 * widget list together, so the two stay parallel. Awake has to run before any of these, because it
 * creates the case list.
 */
using System.Collections.Generic;
using PELVOTIX.Serialization.Script;
using UnityEngine;

namespace PELVOTIX.Scripting
{
    public class DisplayScriptingCaseManager : MonoBehaviour
    {
        private List<DisplayScriptingCase> cases;
        [SerializeField]
        private PageScript script;

        void Awake()
        {
            cases = new List<DisplayScriptingCase>();
        }

        private void OnEnable()
        {
        }

        public void Hydrate(PageScript script)
        {
            this.script = script;
            int requested = script.frameScripts.Count;

            // The pool grows here first; the loop below then binds every kept case, so new ones
            // need no data at this point.
            while(cases.Count < script.frameScripts.Count)
            {

                var sc = DisplayScriptingFactory.GetCase();
                cases.Add(sc);
                sc.gameObject.transform.SetParent(transform, false);
                sc.gameObject.transform.localScale = Vector3.one;
                sc.gameObject.SetActive(true);

            }

            // Walks backwards so RemoveAt never shifts an index that is still to be visited. With
            // 5 cases and 2 frames, indices 4, 3 and 2 go back to the factory and 1 and 0 are
            // rebound.
            for (int i = cases.Count - 1; i >= 0; i--)
            {
                DisplayScriptingCase sc = cases[i];
                if (i >= requested)
                {
                    DisplayScriptingFactory.ReturnCase(sc);
                    cases.RemoveAt(i);
                    continue;
                }

                sc.Hydrate(script.frameScripts[i]);
                sc.SetDeleteCallback(RemoveCase);
            }
        }

        public void AddNewCase()
        {

            var sc = DisplayScriptingFactory.GetCase();
            cases.Add(sc);
            FrameScript f = new FrameScript();
            // The number is taken after adding, so with two cases already shown the new frame gets
            // 3.
            f.number = cases.Count;
            f.description = "";
            f.bubbleScripts = new List<BubbleScript>();
            script.frameScripts.Add(f);

            sc.gameObject.transform.SetParent(transform, false);
            sc.gameObject.SetActive(true);
            sc.gameObject.transform.localScale = Vector3.one;
            sc.Hydrate(f);
            sc.SetDeleteCallback(RemoveCase);
        }

        public void RemoveCase(DisplayScriptingCase sc)
        {

            script.frameScripts.Remove(sc.Retrieve());
            cases.Remove(sc);
            DisplayScriptingFactory.ReturnCase(sc);
            // ReturnCase has already moved the removed case under the factory, so only the
            // remaining siblings are renumbered.
            RefreshIds();
        }

        public void RefreshIds()
        {
            foreach (var scriptingCase in cases)
            {

                // Numbers follow transform order, not list order: sibling indices 0, 1, 2 become
                // 1, 2, 3.
                scriptingCase.OnUpdateId(scriptingCase.gameObject.transform.GetSiblingIndex() + 1);
            }
        }

        public void InsertCase(int id, ScriptingCase existingCase = null)
        {

        }

        public List<FrameScript> Retrieve()
        {
            return script.frameScripts;
        }
    }
}
