/*
 * Builds the page layout for the active comic project from its format and script, then exports
 * thumbnails, saves and routes the UI. OnClick runs GeneratePages under the loading screen, stores
 * the result on the project and asks ExportManager for thumbnails. DoneGeneratingThumbnail then
 * saves and picks callback or alternativeCallback. The static GeneratePage sizes each page with
 * GetDefaultSizeFromFormat, builds its case graph from a full-size root and turns each case into a
 * FrameData.
 */
using System;
using System.Collections.Generic;
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Editor.Graph;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.Serialization.Script;
using PELVOTIX.Utilities;
using PELVOTIX.Utilities.Export;
using UnityEngine;
using UnityEngine.Events;

namespace PELVOTIX.Scripting
{
	public class PageGenerator : MonoBehaviour
	{
		[SerializeField]
		private GameObject preCutModal;

		[SerializeField]
		private UnityEvent callback;

		[SerializeField]
		private UnityEvent alternativeCallback;

		public void OnClick()
		{
			// Without an open project nothing is generated and no callback runs.
			if (ProjectManager.Instance.activeComicProject == null) return;

			LoadingManager.Instance.SetLoadingStatus(true, () =>
			{
				// Generation runs inside the loading callback and replaces any pages the project
				// already had.
				ProjectManager.Instance.activeComicProject.Pages = GeneratePages();	

				/// Generate the pages thumbnail
				ExportManager.Instance.ExportPages(ProjectManager.Instance.activeComicProject.Pages, 
				ExportManager.Quality.THUMBNAIL, DoneGeneratingThumbnail,
				null, false);
			});
		}

		void DoneGeneratingThumbnail()
		{
			LoadingManager.Instance.SetLoadingStatus(false);
			ProjectManager.Instance.SaveActiveProject();

			PageEditor.instance.RefreshEditorStatus();
			if (ProjectManager.Instance.IsShortProject() || ProjectManager.Instance.activeComicProject.format == ComicData.Format.INFINITE_SCROLLER)
			{
				alternativeCallback.Invoke();
				return;
			}
			
			// With exactly one page, that page is opened in the editor and alternativeCallback
			// runs; zero or several pages go to callback.
			if (ProjectManager.Instance.activeComicProject.Pages.Count == 1) 
			{
                PageEditor.instance.SelectPage(ProjectManager.Instance.activeComicProject.Pages[0]);
				alternativeCallback.Invoke();

				// Popup for microtoons only
				if(ProjectManager.Instance.activeComicProject.projectType == ComicData.ProjectType.EXPLORE)
				{
					// Invoke finds the method by its name, so renaming DisplayPreCutModal breaks
					// this call. The modal appears half a second after alternativeCallback.
					Invoke("DisplayPreCutModal" , .5f);
				}
			}
			else {
				callback.Invoke();
			}
		}

		public void DisplayPreCutModal()
		{
			if (preCutModal != null) 
			{
				ModalManager.ShowModal(Instantiate(preCutModal),null );
			}
		}

		public List<PageData> GeneratePages()
		{
			ScriptData allPageScripts = ProjectManager.Instance.activeScript;
			List<PageData> pageDatas = new List<PageData>();

			switch (ProjectManager.Instance.activeComicProject.format)
			{
				case ComicData.Format.NONE:
					Debug.Log("Should not have a project mark as format 'none' when generating pages.");
				break;
				case ComicData.Format.MEME:
				case ComicData.Format.COMIC_STRIP:
				case ComicData.Format.YON_KOMA:
				case ComicData.Format.PORTRAIT_STRIP:
				case ComicData.Format.PORTRAIT:
					// Single-page formats, FREE included, ignore the script and number their page
					// 1.
					pageDatas.Add(GeneratePage(ProjectManager.Instance.activeComicProject.format, null, 1));
				break;
				case ComicData.Format.INFINITE_SCROLLER:
					// Every frame of every storyboard page is gathered in order into one script
					// numbered 1, which gives a single long page; the frames keep their own
					// numbers.
					PageScript singleScriptPage = new PageScript();
					singleScriptPage.frameScripts = new List<FrameScript>();
					singleScriptPage.number = 1;
					foreach (PageScript pageScript in allPageScripts.storyboard)
					{
						foreach (FrameScript frameScript in pageScript.frameScripts)
						{
							singleScriptPage.frameScripts.Add(frameScript);
						}
					}
					pageDatas.Add(GeneratePage(ProjectManager.Instance.activeComicProject.format, singleScriptPage, singleScriptPage.number));
				break;
				case ComicData.Format.FREE:
					pageDatas.Add(GeneratePage(ProjectManager.Instance.activeComicProject.format, null, 1));
				break;
				case ComicData.Format.BD_STRIP:
				case ComicData.Format.WAFFLE:
					foreach (PageScript pageScript in allPageScripts.storyboard)
					{
						pageDatas.Add(GeneratePage(ProjectManager.Instance.activeComicProject.format, pageScript, pageScript.number));
					}
				break;
			}

			return pageDatas;
		}

		public static Vector2 GetDefaultSizeFromFormat(ComicData.Format format)
		{
			// Computes page size from the DefaultSettings width w and height h. With h = 1200,
			// COMIC_STRIP gives (1200, 400), YON_KOMA (600, 1200), PORTRAIT (675, 1200) and
			// PORTRAIT_STRIP (2025, 1200).
			int h = PageEditor.instance.DefaultSettings.height;
			int w = PageEditor.instance.DefaultSettings.width;
			switch (format)
			{
				case ComicData.Format.MEME:
					return new Vector2(w * 0.75f, w * 0.75f);
				case ComicData.Format.COMIC_STRIP:
					return new Vector2(h, h / 3f);
				case ComicData.Format.YON_KOMA:
					// The h / 2 and h / 3 below are integer divisions, so an odd height loses its
					// remainder; for example, h = 1001 gives 500.
					return new Vector2(h / 2, h);
				case ComicData.Format.PORTRAIT_STRIP:
					return new Vector2(1.6875f * h, h);
				case ComicData.Format.PORTRAIT:
					return new Vector2(0.5625f * h, h);
				case ComicData.Format.BD_STRIP:
					return ProjectManager.Instance.activeComicProject.isOrientationVertical ? new Vector2(h / 3, h) : new Vector2(h, h / 3);
				case ComicData.Format.WAFFLE:
					return ProjectManager.Instance.activeComicProject.isOrientationVertical ? new Vector2(w, h) : new Vector2(h,w);
				case ComicData.Format.INFINITE_SCROLLER:
					int caseSize = ProjectManager.Instance.activeComicProject.caseSize;
					// caseSize runs along the scroll axis and w across it; for example, a vertical
					// project with w = 800 and caseSize 600 gives (800, 600).
					return ProjectManager.Instance.activeComicProject.isOrientationVertical ? new Vector2(w, caseSize) : new Vector2(caseSize, w);
					case ComicData.Format.FREE:
					float ratio = ProjectManager.Instance.activeComicProject.caseRatio;
					// A ratio above 1 keeps height h and shrinks the width: ratio 2 with h = 1200
					// gives (600, 1200), and ratio 0.5 gives (1200, 600).
					if (ratio > 1)
					{
						return new Vector2((1 / ratio) * h, h);
					}
					else {
						return new Vector2(h, ratio*h);
					}
				default:
					return new Vector2(w, h);
			}
		}

		/// <summary>
		/// Builds one page at infinite-scroller size holding a single full-size case. The case is
		/// shifted along the scroll axis by (nb - 1) * caseSize; a vertical project with nb = 3 and
		/// caseSize 800 gets an offset of (0, -1600, 0).
		/// </summary>
		private PageData GeneratePage(FrameScript fs, int nb)
		{
			Vector2 size = GetDefaultSizeFromFormat(ComicData.Format.INFINITE_SCROLLER);
			
			PageData pageData = GetPageData(size);
			pageData.pageNumber = nb;

			Vector3 offset = ProjectManager.Instance.activeComicProject.isOrientationVertical ? Vector3.down : Vector3.right;
			offset *= (nb - 1) * ProjectManager.Instance.activeComicProject.caseSize;

			CaseNode root = PageEditor.instance.CreateFullSizeCase(size, offset);
			pageData.graph.Init(root);

			FrameData frameData = new FrameData();
			frameData.nodeId = root.caseId;
			pageData.frames.Add(frameData);

			return pageData;
		}

		private static PageData GetPageData(Vector2 size)
		{
			// Copies the gutter, margins and page colour from DefaultSettings and gives the page a
			// fresh id. The graph stays empty until the caller calls Init with a root case.
			return new PageData
			{
				frames = new List<FrameData>(),
				gutterWidth = PageEditor.instance.DefaultSettings.gutterWidth,
				marginBottom = PageEditor.instance.DefaultSettings.marginBottom,
				marginLeft = PageEditor.instance.DefaultSettings.marginLeft,
				marginRight = PageEditor.instance.DefaultSettings.marginRight,
				marginTop = PageEditor.instance.DefaultSettings.marginTop,
				pageColor = new ColorData(PageEditor.instance.DefaultSettings.pageColor),
				width = size.x,
				height = size.y,
				id = Guid.NewGuid(),
				graph = new PageGraph()
			};
		}

		/// <summary>
		/// Generate a single PageData object with all it's parameters for a single format.
		/// </summary>
		public static PageData GeneratePage(ComicData.Format format, PageScript ps = null, int nb = 0)
		{
			Vector2 size = GetDefaultSizeFromFormat(format);
			
			PageData pageData = GetPageData(size);
			pageData.pageNumber = nb;

			CaseNode root = PageEditor.instance.CreateFullSizeCase(size, new Vector3());
			pageData.graph.Init(root);

			// caseNodes starts with the root and collects every case created below. At the end
			// each entry, root included, becomes one FrameData.
			List<CaseNode> caseNodes = new List<CaseNode>();
			caseNodes.Add(root);

			if (format == ComicData.Format.COMIC_STRIP || format == ComicData.Format.PORTRAIT_STRIP)
			{
				caseNodes.AddRange(root.SplitH(3));
			}

			if (format == ComicData.Format.YON_KOMA)
			{
				caseNodes.AddRange(root.SplitV(4));
			}

			if (format == ComicData.Format.BD_STRIP && ps != null)
			{
				// There is at least one frame even for an empty frame list. Vertical projects
				// split with SplitV, others with SplitH.
				int nbFrame = Mathf.Max(ps.frameScripts.Count, 1);
				if (ProjectManager.Instance.activeComicProject.isOrientationVertical) 
				{
					caseNodes.AddRange(root.SplitV(nbFrame));
				}
				else {
					caseNodes.AddRange(root.SplitH(nbFrame));
				}
			}

			if (format == ComicData.Format.INFINITE_SCROLLER)
			{
				root.orientation = Handle.HandleType.VERTICAL;

				if (ps != null)
				{	
					int nbFrame = Mathf.Max(ps.frameScripts.Count, 1);
					// Only a script with two or more frames stretches the page. The page length on
					// the scroll axis is multiplied by the frame count (4 frames of height 800
					// give 3200), and the root is set to split along that axis.
					if (nbFrame > 1)
					{
						if (ProjectManager.Instance.activeComicProject.isOrientationVertical) 
						{
							pageData.height = nbFrame * pageData.height;
							pageData.graph.root.orientation = Handle.HandleType.VERTICAL;
							(pageData.graph.root as SplitNode).splitType = Handle.HandleType.VERTICAL;
						}
						else {
							pageData.width = nbFrame * pageData.width;
							pageData.graph.root.orientation = Handle.HandleType.HORIZONTAL;
							(pageData.graph.root as SplitNode).splitType = Handle.HandleType.HORIZONTAL;
						}

						// This runs nbFrame - 1 times, so caseNodes ends with nbFrame entries; for
						// example, 4 frames insert 3 cases.
						for (int i = nbFrame - 2; i >= 0; i--)
						{
							CaseNode node = PageEditor.instance.InsertNew(pageData.graph);
							caseNodes.Add(node);
						}
					}
				}
			}


			if (format == ComicData.Format.WAFFLE && ps != null)
			{
				int nbFrame = Mathf.Max(ps.frameScripts.Count, 1);
				// The grid has line = ceil(sqrt(nbFrame)) lines and nbFrame / line cases per line,
				// and the first nbFrame % line lines get one more. With 5 frames, line is 3, steps
				// i = 0 and 1 split caseNodes[i] (root at index 0) into 2, and step 2 splits
				// nothing.
				int line = Mathf.CeilToInt(Mathf.Sqrt(nbFrame));
				caseNodes.AddRange(root.SplitV(line));
				

				int nbRowPerLine = Mathf.FloorToInt(nbFrame / line);
				int remainingCasePerLine = nbFrame % line;
				for (int i = 0; i < line; i++)
				{
					int additionalCase = i < remainingCasePerLine ? 1 : 0;
					if (nbRowPerLine + additionalCase > 1)
					{
						caseNodes.AddRange(caseNodes[i].SplitH(nbRowPerLine + additionalCase));
					}
				}
			}
			
			foreach (CaseNode node in caseNodes)
			{
				FrameData frameData = new FrameData();
				frameData.nodeId = node.caseId;
				pageData.frames.Add(frameData);
			}
			
			return pageData;
		}
	}
}
