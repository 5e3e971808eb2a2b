/*
 * Keeps a list of pooled ScriptingPage views in step with the active script's storyboard. Hydrate
 * rebuilds the list when a project opens, and selecting a page feeds its script to the case
 * manager. GetScript reads the edited pages back into ScriptData, which is saved when the flow
 * leaves the scripting step.
 */
using System;
using System.Collections.Generic;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.Serialization.Script;
using UnityEngine;

namespace PELVOTIX.Scripting
{
	public class ScriptingPageManager : MonoBehaviour
	{
		[SerializeField]
		private ScriptingPage pagePrefab;
		private List<ScriptingPage> pages;

		private ScriptData scriptData;

		[SerializeField]
		private ScriptingCaseManager caseManager;

		private ScriptingPage activePage;

		private bool isScripting;

		void Awake()
		{
			pages = new List<ScriptingPage>();

			ProjectManager.OnProjectOpened += HandleProjectChanged;
			StateManager.OnStepChanged += HandleStepChange;
		}

		void OnDestroy()
		{
			ProjectManager.OnProjectOpened -= HandleProjectChanged;
			StateManager.OnStepChanged -= HandleStepChange;
		}

		void HandleProjectChanged(ComicData project)
		{
			Hydrate(ProjectManager.Instance.activeScript);
		}

		void HandleStepChange(StateManager.ProjectCreationStep step)
		{
			// isScripting records entry into SCRIPTING, so the script is saved once on leaving it
			// and not on moves between other steps.
			if (step == StateManager.ProjectCreationStep.SCRIPTING)
			{
				isScripting = true;
				return;
			}

			if (isScripting) 
			{
				ProjectManager.Instance.SaveActiveScript();
			}

			isScripting = false;
		}

		public void Hydrate(ScriptData scriptData)
		{
			this.scriptData = scriptData;

			int targetCount = scriptData.storyboard.Count;

			// Pulls pages from ScriptingFactory until there is one view per storyboard page.
			while (pages.Count < targetCount)
			{
				ScriptingPage page = ScriptingFactory.GetPage();
				pages.Add(page);

				page.transform.SetParent(transform, false);
				page.transform.localScale = Vector3.one;
				page.DeSelect();
				page.gameObject.SetActive(true);
			}

			// Walks backwards so that RemoveAt on the surplus tail never shifts an index still to
			// visit. With 5 views and 3 pages, views 4 and 3 go back to the factory, views 2 to 0
			// are rehydrated, and page 0 is selected last.
			for (int i = pages.Count - 1; i >= 0; i--)
			{
				ScriptingPage page = pages[i];

				if (i >= targetCount) 
				{
					ScriptingFactory.ReturnPage(page);
					pages.RemoveAt(i);

					continue;
				}

				page.Hydrate(scriptData.storyboard[i]);
				page.SetSelectCallback(SelectPage);
				page.SetDeleteCallback(DeletePage);

				if (i == 0) 
				{
					page.Select();
				}
			}
		}

		public void AddNewPage()
		{
			ScriptingPage page = ScriptingFactory.GetPage();
			pages.Add(page);

			PageScript pageScript = new PageScript();
			// The number is the 1-based position after adding, so the third page gets 3.
			// scriptData must already have been set by Hydrate.
			pageScript.number = pages.Count;

			/// Create a new page with a single frame for a starter
			pageScript.frameScripts = new List<FrameScript>();
			FrameScript fs = new FrameScript();
			fs.number = 1;
			fs.bubbleScripts = new List<BubbleScript>();
			pageScript.frameScripts.Add(fs);

			scriptData.storyboard.Add(pageScript);

			page.Hydrate(pageScript);


			page.transform.SetParent(transform, false);
			page.transform.localScale = Vector3.one;
			page.SetSelectCallback(SelectPage);
			page.SetDeleteCallback(DeletePage);
			page.gameObject.SetActive(true);

			page.Select();
		}

		/// <summary>
		/// Insert a new page, coming from the preset scenario
		/// </summary>
		public void AddExistingPage(PageScript script)
		{
			ScriptingPage page = ScriptingFactory.GetPage();
			pages.Add(page);

			// Unlike AddNewPage, this does not append the script to scriptData.storyboard and does
			// not activate or select the view. GetScript still includes the page because it
			// rebuilds the storyboard from the views.
			page.Hydrate(script);

			page.transform.SetParent(transform, false);
			page.transform.localScale = Vector3.one;
			page.SetSelectCallback(SelectPage);
			page.SetDeleteCallback(DeletePage);
		}

		private void DeletePage(ScriptingPage sp)
		{

		}

		private void SelectPage(ScriptingPage sp)
		{
			if (activePage != null) 
			{
				activePage.DeSelect();
			}

			activePage = sp;
			// The case manager shows the script of the most recently selected page.
			this.caseManager.Hydrate(sp.Retrieve());
		}

		public void InsertPage(int id, ScriptingPage existingPage = null)
		{

		}

		public List<PageScript> Retrieve()
		{
			List<PageScript> res = new List<PageScript>();
			foreach (var page in pages)
			{
				res.Add(page.Retrieve());
			}
			return res;
		}

		public ScriptData GetScript()
		{
			// Mutates and returns the stored ScriptData: id is reset to 0 and the storyboard is
			// replaced by the views' scripts in list order.
			scriptData.id = 0;
			scriptData.storyboard = Retrieve();

			return scriptData;
		}

	}


}
