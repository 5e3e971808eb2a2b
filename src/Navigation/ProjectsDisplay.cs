/*
 * Lists ProjectManager's comic and avatar projects as pooled UI items in two panels, with one
 * panel shown at a time through its CanvasGroup and the shared ScrollRect. Refresh binds each pool
 * slot to the project at the same index, adds items when there are more projects than slots, and
 * hides slots that are left over. Changing between grid and list destroys both pools so they are
 * rebuilt from the matching prefabs. Filter then hides or reshows bound items by name in the panel
 * picked by projectType, and a toggle limits both lists to downloaded projects.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using System;
using PELVOTIX.Avatar;

namespace PELVOTIX.Navigation {

	public class ProjectsDisplay : MonoBehaviour {

		[SerializeField] private GameObject projectItemPrefab;
		[SerializeField] private GameObject projectShortItemPrefab;
		[SerializeField] private GameObject AvatarItemPrefab;
		[SerializeField] private GameObject AvatarShortItemPrefab;

		/// <summary>
		/// Pool index i is bound to index i of the matching ProjectManager list. Start replaces any
		/// serialized contents with an empty list, and Avatarprojectpool stays null until then.
		/// </summary>
		[SerializeField] private List<GameObject> Comicsprojectpool;
		private List<GameObject> Avatarprojectpool;

		[SerializeField] private CanvasGroup ComicsPanel;
		[SerializeField] private CanvasGroup AvatarsPanel;

		[SerializeField] private ScrollRect scrollView;
		[SerializeField] private GameObject projectTypeFilter;
		[SerializeField] public GameObject projectTypeDisplay;
		[SerializeField] private GameObject toogleFilterImportedProject;

		[SerializeField] private GameObject infoNewCorpus;
		[SerializeField] private Text infoNewCorpusText;

		[SerializeField] private ProjectFilter searchbar;

		private string projectType = "History";
		private string projectDisplayType = "Grid"; // Deux mode d'affichage en List ou en Grid

		private bool filterByImported = false;
		void Start() {
			projectType = "History";
			Comicsprojectpool = new List<GameObject>();
            Avatarprojectpool = new List<GameObject>();

			// Unity only calls Start once, so these handlers are added once per instance and are
			// removed in OnDestroy.
			ProjectManager.OnProjectsAvailableUpdated += new ProjectManager.ProjectsUpdateAction(Refresh);

			AvatarManager.OnPNGSaved += RefreshPNGAvatar;

			// Refresh and Filter read ProjectItem from every comic item, so a prefab without it is
			// reported at startup.
			if (projectItemPrefab.GetComponent<ProjectItem>() == null) {
				Debug.LogError(new MissingReferenceException());
			}

			AssetManager.OnClustersUpdated += displayInfoNewCorpus;
			LocalizationManager.OnLanguageChanged += displayInfoNewCorpus;
		}

		void OnDestroy() {
			ProjectManager.OnProjectsAvailableUpdated -= new ProjectManager.ProjectsUpdateAction(Refresh);
			AvatarManager.OnPNGSaved -= RefreshPNGAvatar;
			AssetManager.OnClustersUpdated -= displayInfoNewCorpus;
			LocalizationManager.OnLanguageChanged -= displayInfoNewCorpus;
		}

		/// <summary>
		/// Items are instances of one prefab per mode, so switching mode destroys them all and
		/// Refresh creates new ones from the prefab for the new mode. The search is run again
		/// because Refresh shows every bound item whatever the search text is. The button whose
		/// GameObject name equals type is made opaque and the others fully transparent. A type
		/// other than "List" or "Grid" leaves the containers as they were, while new items use the
		/// grid prefab.
		/// </summary>
		public void changeDisplayType(string type){
			projectDisplayType = type;
			EmptyAllProject();
			Refresh();
			if (searchbar.IsFilterActif){searchbar.Filter();}
			foreach (Transform item in projectTypeDisplay.transform) {
				if (type==item.name){ item.gameObject.GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().color = new Color32(255, 255, 255, 255);}
				else { item.gameObject.GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().color = new Color32(255, 255, 255, 0);}
			}
			switch(type){
				case "List":
					ComicsPanel.transform.Find("Grid").gameObject.SetActive(false);
					ComicsPanel.transform.Find("List").gameObject.SetActive(true);
					AvatarsPanel.transform.Find("Grid").gameObject.SetActive(false);
					AvatarsPanel.transform.Find("List").gameObject.SetActive(true);
					break;
				case "Grid":
					ComicsPanel.transform.Find("List").gameObject.SetActive(false);
					ComicsPanel.transform.Find("Grid").gameObject.SetActive(true);
					AvatarsPanel.transform.Find("List").gameObject.SetActive(false);
					AvatarsPanel.transform.Find("Grid").gameObject.SetActive(true);
					break;
			}
		}

		/// <summary>
		/// Filter buttons are matched by GameObject name: the chosen one gets the coloured
		/// background and white text, and the rest get white with grey text. Only "History" and
		/// "Avatar" switch panels; any other value still sets projectType, and with it Filter
		/// matches no case.
		/// </summary>
		public void displayProjectType(string type) {
			projectType = type;
			if (searchbar.IsFilterActif){searchbar.Filter();}
			foreach (Transform item in projectTypeFilter.transform) {
				if (type==item.name){item.gameObject.GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().color = new Color32(255, 45, 86, 255);
					item.transform.Find("Text").gameObject.GetComponent<Text>().color = new Color32(255, 255, 255, 255);}
				else {item.gameObject.GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().color = new Color32(255, 255, 255, 255);
					item.transform.Find("Text").gameObject.GetComponent<Text>().color = new Color32(91, 95, 99, 255);}
			}
			if (type == "History") {
				this.ShowComicsProjects();
			} else if (type == "Avatar") {
				this.ShowAvatarProjects();
			}
		}

		/// <summary>
		/// The search is run again after Refresh, since Refresh reactivates items the search had
		/// hidden.
		/// </summary>
		public void toogleDisplayImportedProject() {
			filterByImported = !filterByImported;
			Refresh();
			if (searchbar.IsFilterActif){searchbar.Filter();}
		}

		/// <summary>
		/// New items start inactive because Refresh activates only the slots that get a project.
		/// Parenting with worldPositionStays false and resetting localScale keep the prefab's
		/// layout, and SetAsLastSibling keeps the on-screen order equal to the pool order.
		/// </summary>
		void AddProject() {
			GameObject projet;
			switch (projectDisplayType) {
				case "Grid": projet = Instantiate(projectItemPrefab);
					projet.transform.SetParent(ComicsPanel.transform.transform.Find("Grid"), false);
					break;
				case "List": projet = Instantiate(projectShortItemPrefab);
					projet.transform.SetParent(ComicsPanel.transform.transform.Find("List"), false);
					break;
				default: projet = Instantiate(projectItemPrefab);
					projet.transform.SetParent(ComicsPanel.transform.transform.Find("Grid"), false);
					break;
			} projet.SetActive(false);
			Comicsprojectpool.Add(projet);
			projet.GetComponent<RectTransform>().localScale = Vector3.one;
			projet.transform.SetAsLastSibling();
		}

		/// <summary>
		/// Mirrors AddProject for the avatar panel, pool and prefabs.
		/// </summary>
		void AddAvatar() {
			GameObject projet;
			switch (projectDisplayType) {
				case "Grid": projet = Instantiate(AvatarItemPrefab);
					projet.transform.SetParent(AvatarsPanel.transform.transform.Find("Grid"), false);
					break;
				case "List": projet = Instantiate(AvatarShortItemPrefab);
					projet.transform.SetParent(AvatarsPanel.transform.transform.Find("List"), false);
					break;
				default: projet = Instantiate(AvatarItemPrefab);
					projet.transform.SetParent(AvatarsPanel.transform.transform.Find("Grid"), false);
					break;
			} projet.SetActive(false);
			Avatarprojectpool.Add(projet);
			projet.GetComponent<RectTransform>().localScale = Vector3.one;
			projet.transform.SetAsLastSibling();
		}

		/// <summary>
		/// The pool only grows. With 3 items and 5 projects, two items are added. With 5 items and
		/// 3 projects, slots 3 and 4 are hidden but keep their old binding. With filterByImported
		/// on, a slot whose project is not downloaded is hidden, but slot i still maps to project
		/// i.
		/// </summary>
		public void RefreshComicsProjects(){
			if (Comicsprojectpool != null){
				int poolSize = Comicsprojectpool.Count;
				int availableProjectsCount = ProjectManager.Instance.availableComicProjects.Count;
				var availableProjects = new List<ComicData>(ProjectManager.Instance.availableComicProjects);

				if (availableProjectsCount > Comicsprojectpool.Count){
					for (int i = 0; i < availableProjectsCount - poolSize; i++){
						AddProject();
					}
				}
				
				for (int i = 0; i < Comicsprojectpool.Count; i++)
				{
					if (i < availableProjectsCount && 
						(!filterByImported || (filterByImported && availableProjects[i].downloadProject))) 
					{
						Comicsprojectpool[i].GetComponent<ProjectItem>().project = availableProjects[i];
						// Mobile prefabs label their items with a legacy Text and the others with
						// TextMeshPro, so each build needs the matching prefab.
						if (GameManager.IsMobileVersion) {
							Comicsprojectpool[i].GetComponentInChildren<Text>().text = availableProjects[i].name;
						} else {
							Comicsprojectpool[i].GetComponentInChildren<TMPro.TextMeshProUGUI>().text = availableProjects[i].name;
						}
						Comicsprojectpool[i].SetActive(true);
					}
					else
					{
						Comicsprojectpool[i].SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// Same pooling as RefreshComicsProjects for AvatarData. It does nothing if called before
		/// Start has created the pool.
		/// </summary>
		public void RefreshAvatarProjects(){
			if (Avatarprojectpool != null){
				int poolSize = Avatarprojectpool.Count;
				int availableProjectsCount = ProjectManager.Instance.availableAvatarProjects.Count;
				var availableProjects = new List<AvatarData>(ProjectManager.Instance.availableAvatarProjects);

				if (availableProjectsCount > Avatarprojectpool.Count){
					for (int i = 0; i < availableProjectsCount - poolSize; i++){
						AddAvatar();
					}
				}
				
				for (int i = 0; i < Avatarprojectpool.Count; i++)
				{
					if (i < availableProjectsCount && 
						(!filterByImported || (filterByImported && availableProjects[i].downloadProject))) 
					{
						Avatarprojectpool[i].GetComponent<AvatarProjectItem>().Data = availableProjects[i];
						if (GameManager.IsMobileVersion) {
							Avatarprojectpool[i].GetComponentInChildren<Text>().text = availableProjects[i].name;
						} else {
							Avatarprojectpool[i].GetComponentInChildren<TMPro.TextMeshProUGUI>().text = availableProjects[i].name;
						}
						Avatarprojectpool[i].SetActive(true);
					}
					else
					{
						Avatarprojectpool[i].SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// Reassigning Data with its own value changes no data. It only reruns whatever
		/// AvatarProjectItem does on assignment, for each item bound to the avatar whose id matches
		/// the saved PNG.
		/// </summary>
		public void RefreshPNGAvatar(string idRefresh)
		{
			foreach (var go in Avatarprojectpool)
			{
				AvatarProjectItem api = go.GetComponent<AvatarProjectItem>();
				if (api.Data != null && api.Data.id == idRefresh)
				{
					api.Data = api.Data;
				}
			}
		}

        /// <summary>
        /// Only the first new corpus is named. A non-null version selects the "OC_update" text and
        /// a null one selects "OC_new", and in both cases %corpus_name% is filled with that
        /// corpus's name. An empty list hides the banner.
        /// </summary>
        public void displayInfoNewCorpus() {
            List<ClusterSourceData> newCorpus = AssetManager.instance.getListNewOnlineCorpus();
            if (newCorpus.Count > 0) {
                infoNewCorpus.SetActive(true);
                Dictionary<string, string> corpus_name = new Dictionary<string, string>();
                corpus_name.Add("%corpus_name%", newCorpus[0].name);

                if (newCorpus[0].version != null) {
                    infoNewCorpusText.text = GameManager.Instance.GetTextForKey("OC_update", corpus_name);
                }
                else {
                    infoNewCorpusText.text = GameManager.Instance.GetTextForKey("OC_new", corpus_name);
                }
				// Forcer le rebuild immédiatement
				Canvas.ForceUpdateCanvases();
				// Turning the parent's HorizontalLayoutGroup off and on after the forced canvas
				// update makes it lay out again around the new text.
				infoNewCorpusText.transform.parent.GetComponent<HorizontalLayoutGroup>().enabled = false;
				infoNewCorpusText.transform.parent.GetComponent<HorizontalLayoutGroup>().enabled = true;
            }
            else {
                infoNewCorpus.SetActive(false);
            }
        }
		
		/// <summary>
		/// Does not run the search again; changeDisplayType and toogleDisplayImportedProject call
		/// searchbar.Filter afterwards for that.
		/// </summary>
		public void Refresh() {
			this.RefreshComicsProjects();
			this.RefreshAvatarProjects();
		}

		/// <summary>
		/// Destroy takes effect only at the end of the frame, so entries are removed from the lists
		/// at once and the next Refresh instantiates fresh items.
		/// </summary>
		void EmptyAllProject() {
			while (Comicsprojectpool.Count>0)
			{
				Destroy(Comicsprojectpool[0]);
				Comicsprojectpool.RemoveAt(0);
			}

			while (Avatarprojectpool.Count>0)
			{
				Destroy(Avatarprojectpool[0]);
				Avatarprojectpool.RemoveAt(0);
			}
		}

		/// <summary>
		/// Matching is a case-insensitive substring test through ToUpper, so an empty compare
		/// matches every name. A non-matching item is hidden only if it is active. A matching item
		/// is shown only if its project is still in ProjectManager's list and passes the imported
		/// filter, which keeps the stale bindings of surplus slots hidden. Entries to drop are
		/// removed after the loop, because the pool cannot change while it is being enumerated.
		/// </summary>
		public void Filter(string compare){
			switch(this.projectType){
				case "History":
					List<GameObject> comicsToRemove = new List<GameObject>();
					foreach (GameObject item in Comicsprojectpool)
					{
						// Through Unity's overloaded ==, a destroyed GameObject compares equal to
						// null, so destroyed entries are caught here.
						if (item == null) {
							comicsToRemove.Add(item);
							continue;
						}
						if(item.GetComponent<ProjectItem>().project == null){
							comicsToRemove.Add(item);
							continue;
						}
						else if(!item.GetComponent<ProjectItem>().project.name.ToUpper().Contains(compare.ToUpper()) && item.activeSelf==true){
							item.SetActive(false);
						}
						else if(item.GetComponent<ProjectItem>().project.name.ToUpper().Contains(compare.ToUpper()) 
							&& ProjectManager.Instance.availableComicProjects.Contains(item.GetComponent<ProjectItem>().project)
							&& (!filterByImported || item.GetComponent<ProjectItem>().project.downloadProject)){
							item.SetActive(true);
						}
					}
					foreach (var item in comicsToRemove)
					{
						Comicsprojectpool.Remove(item);
						if (item != null) {
							Destroy(item);
						}
					}
				break;

				case "Avatar":
					List<GameObject> avatarsToRemove = new List<GameObject>();
					foreach (GameObject item in Avatarprojectpool)
					{
						if (item == null) {
							avatarsToRemove.Add(item);
							continue;
						}
						if(item.GetComponent<AvatarProjectItem>().Data == null){
							avatarsToRemove.Add(item);
							continue;
						}
						else if(!item.GetComponent<AvatarProjectItem>().Data.name.ToUpper().Contains(compare.ToUpper()) && item.activeSelf==true){
							item.SetActive(false);
						}
						else if(item.GetComponent<AvatarProjectItem>().Data.name.ToUpper().Contains(compare.ToUpper()) 
							&& ProjectManager.Instance.availableAvatarProjects.Contains(item.GetComponent<AvatarProjectItem>().Data)
							&& (!filterByImported || item.GetComponent<AvatarProjectItem>().Data.downloadProject)){
							item.SetActive(true);
						}
					}
					foreach (var item in avatarsToRemove)
					{
						Avatarprojectpool.Remove(item);
						if (item != null) {
							Destroy(item);
						}
					}
				break;
			}
		}

		/// <summary>
		/// The hidden panel keeps its items, but with alpha 0 and raycasts off it shows nothing and
		/// takes no clicks. The ScrollRect content follows the visible panel.
		/// </summary>
		public void ShowComicsProjects() {
			ComicsPanel.alpha = 1;
			ComicsPanel.blocksRaycasts = true;
			ComicsPanel.interactable = true;
			AvatarsPanel.alpha = 0;
			AvatarsPanel.blocksRaycasts = false;
			AvatarsPanel.interactable = false;
			scrollView.content = ComicsPanel.GetComponent<RectTransform>();
		}

		public void ShowAvatarProjects() {
			AvatarsPanel.alpha = 1;
			AvatarsPanel.blocksRaycasts = true;
			AvatarsPanel.interactable = true;
			ComicsPanel.alpha = 0;
			ComicsPanel.blocksRaycasts = false;
			ComicsPanel.interactable = false;
			scrollView.content = AvatarsPanel.GetComponent<RectTransform>();
		}
	}
}
