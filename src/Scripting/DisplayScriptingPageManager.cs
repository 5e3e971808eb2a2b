/*
 * Lists the active script's pages as pooled DisplayScriptingPage tabs, one per storyboard entry
 * and in the same order, and drives a DisplayScriptingCaseManager with whichever page is selected.
 * Hydrate rebinds all tabs from a ScriptData and selects the first. AddNewPage appends a page
 * holding one empty frame to both the storyboard and the tab list, then selects it. A selection
 * goes from a tab's Select through SelectPage, which deselects the old tab and rebinds the case
 * manager. GetScript writes the tab order back into the script data.
 */
using System.Collections.Generic;
using UnityEngine;
using PELVOTIX.Serialization;
using PELVOTIX.Serialization.Script;

namespace PELVOTIX.Scripting
{
    public class DisplayScriptingPageManager : MonoBehaviour
    {
        [SerializeField]
        private DisplayScriptingPage pagePrefab;

        private List<DisplayScriptingPage> pages;
        private ScriptData scriptData;
        [SerializeField]
        private DisplayScriptingCaseManager caseManager;
        private DisplayScriptingPage activePage;

        void Awake()
        {

            pages = new List<DisplayScriptingPage>();
        }

        void Start()
        {
            // Loads the project's active script after every Awake has run, so the factory pools
            // and the page list already exist.
            Hydrate(PELVOTIX.Navigation.ProjectManager.Instance.activeScript);
        }

        /// <summary>
        /// Shown again (once Start has loaded a script): the active script may since be another
        /// project's, or edited in the scripting step.
        /// </summary>
        void OnEnable()
        {
            if (scriptData != null) Hydrate(PELVOTIX.Navigation.ProjectManager.Instance.activeScript);
        }

        private void OnDestroy()
        {

        }

        public void Hydrate(ScriptData scriptData)
        {
            this.scriptData = scriptData;
            int requested = scriptData.storyboard.Count;

            // New tabs start deselected; the loop below selects only the first one.
            while (pages.Count < requested)
            {

                var p = DisplayScriptingFactory.GetPage();
                pages.Add(p);
                p.gameObject.transform.SetParent(transform, false);
                p.gameObject.transform.localScale = Vector3.one;
                p.DeSelect();
                p.gameObject.SetActive(true);

            }
            // Walks backwards so removals keep the remaining indices valid. Index 0 is visited
            // last, so every tab is bound before the first one is selected.
            for (int i = pages.Count - 1; i >= 0; i--)
            {
                DisplayScriptingPage p = pages[i];
                if (i >= requested)
                {
                    DisplayScriptingFactory.ReturnPage(p);
                    pages.RemoveAt(i);
                    continue;
                }

                p.Hydrate(scriptData.storyboard[i]);
                // The callbacks must be set before Select, because Select invokes OnSelect.
                p.SetSelectCallback(SelectPage);
                p.SetDeleteCallback(DeletePage);

                // Selecting page 0 rebinds the case manager to that page's frames through
                // SelectPage.
                if (i == 0)
                {
                    p.Select();
                }
            }
        }
        public void AddNewPage()
        {

            var p = DisplayScriptingFactory.GetPage();
            pages.Add(p);
            PageScript sp = new PageScript();
            // The number counts the tab just added, so with three pages the new one is page 4. Its
            // single frame is numbered 1.
            sp.number = pages.Count;
            sp.frameScripts = new List<FrameScript>();
            FrameScript f = new FrameScript();
            f.number = 1;
            f.bubbleScripts = new List<BubbleScript>();
            sp.frameScripts.Add(f);
            scriptData.storyboard.Add(sp);
            p.Hydrate(sp);
            p.gameObject.transform.SetParent(transform, false);
            p.gameObject.transform.localScale = Vector3.one;
            p.SetSelectCallback(SelectPage);
            p.SetDeleteCallback(DeletePage);
            p.gameObject.SetActive(true);
            p.Select();
        }

        /// <summary>
        /// Binds a tab to an existing PageScript without adding it to the storyboard, calling
        /// SetActive or selecting it.
        /// </summary>
        public void AddExistingPage(PageScript script)
        {
            var p = DisplayScriptingFactory.GetPage();
            pages.Add(p);
            p.Hydrate(script);
            p.gameObject.transform.SetParent(transform, false);
            p.gameObject.transform.localScale = Vector3.one;
            p.SetSelectCallback(SelectPage);
            p.SetDeleteCallback(DeletePage);
        }

        private void DeletePage(DisplayScriptingPage sp)
        {

        }

        private void SelectPage(DisplayScriptingPage sp)
        {
            if (activePage != null)
            {
                activePage.DeSelect();
            }
            activePage = sp;
            // From here the case manager edits this page's frame list in place.
            caseManager.Hydrate(sp.Retrieve());

        }

        public void InsertPage(int id, DisplayScriptingPage existingPage = null)
        {

        }

        /// <summary>
        /// Builds the page list in tab order from each tab's bound PageScript.
        /// </summary>
        public List<PageScript> Retrieve()
        {
            List<PageScript> s = new List<PageScript>();
            foreach (DisplayScriptingPage dsp in pages)
            {
                s.Add(dsp.Retrieve());
            }
            return s;
        }

        public ScriptData GetScript()
        {
            // Resets the id to 0 and replaces the storyboard with the tab-ordered list, then
            // returns the same object.
            scriptData.id = 0;
            scriptData.storyboard = Retrieve();
            return scriptData;
        }
    }
}
