/*
 * Shows one pooled ScriptingCase for each FrameScript of the bound PageScript and keeps
 * script.frameScripts and the case list parallel. Hydrate rebinds a whole page, growing or
 * shrinking the pool to match the frame count. AddNewCase appends a blank frame to both lists, and
 * RemoveCase drops one from both and renumbers the rest by each case's sibling position. Either
 * Hydrate or the serialized field has to supply script before AddNewCase or RemoveCase runs.
 */
using System.Collections.Generic;
using UnityEngine;
using PELVOTIX.Serialization.Script;

namespace PELVOTIX.Scripting
{
    public class ScriptingCaseManager : MonoBehaviour
    {
        private List<ScriptingCase> cases;
        [SerializeField]
        private PageScript script;

        void Awake()
        {
            cases = new List<ScriptingCase>();
        }

        public void Hydrate(PageScript script)
        {
            this.script = script;
            int requested = script.frameScripts.Count;

            // This only fetches and parents rows; the backwards loop below binds them.
            while(cases.Count < script.frameScripts.Count)
            {

                var sc = ScriptingFactory.GetCase();
                cases.Add(sc);
                sc.gameObject.transform.SetParent(transform,false);
                sc.gameObject.transform.localScale = Vector3.one;
                sc.gameObject.SetActive(true);

            }

            // With 4 cases and 2 frames, indices 3 and 2 return to the pool and 1 and 0 are
            // rebound. Walking down keeps RemoveAt from shifting entries not yet visited.
            for (int i = cases.Count - 1; i >= 0; i--)
            {
                ScriptingCase sc = cases[i];
                if (i >= requested)
                {
                    ScriptingFactory.ReturnCase(sc);
                    cases.RemoveAt(i);
                    continue;
                }

                sc.Hydrate(script.frameScripts[i]);
                sc.SetDeleteCallback(RemoveCase);
            }
        }

        public void AddNewCase()
        {

            var sc = ScriptingFactory.GetCase();
            cases.Add(sc);
            FrameScript f = new FrameScript();
            // Numbered after adding, so on a page with two frames the new one gets frame 3.
            f.number = cases.Count;
            f.description = "";
            f.bubbleScripts = new List<BubbleScript>();
            script.frameScripts.Add(f);

            sc.gameObject.transform.SetParent(transform,false);
            sc.gameObject.SetActive(true);
            sc.gameObject.transform.localScale = Vector3.one;
            sc.Hydrate(f);
            sc.SetDeleteCallback(RemoveCase);
        }

        public void RemoveCase(ScriptingCase sc)
        {

            // Retrieve refreshes the frame's bubble list first, then that FrameScript is removed
            // from the page.
            script.frameScripts.Remove(sc.Retrieve());
            cases.Remove(sc);
            ScriptingFactory.ReturnCase(sc);
            RefreshIds();
        }

        public void RefreshIds()
        {
            foreach(var scriptingCase in cases)
            {

                // Sibling order, not list order, decides the number; the returned case is no
                // longer a sibling.
                scriptingCase.OnUpdateId(scriptingCase.gameObject.transform.GetSiblingIndex()+1);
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
