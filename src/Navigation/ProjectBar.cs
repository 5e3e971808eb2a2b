/*
 * Keeps the desktop title bar in step with project state: events from ProjectManager, StateManager
 * and LocalizationManager all lead to UpdateProjectInfos, which picks between a section title and
 * an editable project title with a localized type and format line. SetTitleFormat swaps two
 * CanvasGroups, and SetTitle and SetInfos write to whichever text the current format selects, so
 * the format has to be set before the text. Editing the title renames the active project and saves
 * it, or renames the temporary project in memory, while input actions are rerouted for the length
 * of the edit.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PELVOTIX;
using UnityEngine.Localization;
using System.IO;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using TMPro;


namespace PELVOTIX.Navigation
{
    public class ProjectBar : MonoBehaviour
    {

        /// <summary>
        /// In Project format the title is shown through placeholder, which sits over
        /// projectTitleInputField, and the input field holds text only while editing; in Section
        /// format projectTitle is used.
        /// </summary>
        [Header("Titles")] [SerializeField] TMP_Text projectTitle;
        [SerializeField] TMP_InputField projectTitleInputField;
        [SerializeField] TMP_Text placeholder;

        /// <summary>
        /// Line under the project name; it is emptied in Section format and filled from
        /// GetProjectBottomLine in Project format.
        /// </summary>
        [SerializeField] Text projectInfos;
        [SerializeField] CanvasGroup titleProject;
        [SerializeField] CanvasGroup titleSection;


        [Space] [SerializeField] GameObject shortIcon;
        [SerializeField] GameObject freeIcon;

        ProjectManager pm;

        [SerializeField] GameObject CharacterButton;
        [SerializeField] GameObject ScriptButton;

        /// <summary>
        /// Set in the inspector as the starting format; SetTitleFormat overwrites it, and SetTitle
        /// and SetInfos read it to choose which text to write.
        /// </summary>
        [SerializeField] private TitleFormat currentTitleFormat;
        private void Start()
        {
            pm = ProjectManager.Instance;
            ProjectManager.OnProjectOpened += HandleProjectOpened;
            ProjectManager.OnPartialProjectCreated += UpdateProjectInfos;
            ProjectManager.OnFormatSelected += UpdateProjectInfos;
            // Any tab change re-runs UpdateProjectInfos, because the OPEN_PROJECT tab overrides
            // the project title.
            StateManager.OnTabChanged += RefreshProjectInfos;
            ProjectManager.OnProjectClosed  += HandleProjectClosed;

            LocalizationManager.OnLanguageChanged += UpdateProjectInfos;

            // CloseProjectInfos runs before SetTitleFormat, so the first title goes to whichever
            // text the inspector-set format selects.
            CloseProjectInfos();
            SetTitleFormat(currentTitleFormat);
            
            if (placeholder != null)
            {
                placeholder.gameObject.SetActive(true);
            }
                
        }

        private void OnDestroy()
        {
            // Removes exactly the handlers added in Start; the events are reached through their
            // types, so a destroyed bar would otherwise still be called.
            ProjectManager.OnProjectOpened -= HandleProjectOpened;
            ProjectManager.OnPartialProjectCreated -= UpdateProjectInfos;
            ProjectManager.OnFormatSelected -= UpdateProjectInfos;
            StateManager.OnTabChanged -= RefreshProjectInfos;
            ProjectManager.OnProjectClosed -= HandleProjectClosed;
            LocalizationManager.OnLanguageChanged -= UpdateProjectInfos;
        }

        private void HandleProjectOpened(ComicData project)
        {
            UpdateProjectInfos();
        }

        private void HandleProjectClosed(ComicData project)
        {
            CloseProjectInfos();
        }

        // Update is called once per frame
        void Update()
        {

        }

        public enum TitleFormat
        {
            Section,
            Project
        }
        /// <summary>
        /// Shows one CanvasGroup and hides the other by alpha, turning off interaction and raycasts
        /// on the hidden one so it takes no clicks.
        /// </summary>
        public void SetTitleFormat(TitleFormat format)
        {
            currentTitleFormat = format;
            if (format == TitleFormat.Project)
            {
                titleProject.alpha = 1;
                titleProject.interactable = true;
                titleProject.blocksRaycasts = true;
                titleSection.alpha = 0;
                titleSection.interactable = false;
                titleSection.blocksRaycasts = false;

            }
            else if (format == TitleFormat.Section)
            {
                titleProject.alpha = 0;
                titleProject.interactable = false;
                titleProject.blocksRaycasts = false;
                titleSection.alpha = 1;
                titleSection.interactable = true;
                titleSection.blocksRaycasts = true;
            }
        }

        //recupérer l'info à afficher en dessous du nom du projet dans la titlebar
        public string GetProjectBottomLine(bool lineBreak = false)
        {
            // Builds the type text, then the format text. E.g. a LONG project in COMIC_STRIP
            // format gives the CP_follow_guide text, " - ", then the CP_comic_strip text. A NONE
            // type returns the CP_project_create text at once and skips the format. A FREE type
            // adds no separator, and a FREE format adds nothing.
            string bottomLine = "";

            if (pm.activeComicProject != null)
            {
                // With lineBreak the result starts with a newline, so SetInfos can append it under
                // the title in the same text.
                if (lineBreak) bottomLine = "\n";
                switch (pm.activeComicProject.projectType)
                {
                    case ComicData.ProjectType.NONE:
                        bottomLine += GameManager.Instance.GetTextForKey("CP_project_create");
                        return bottomLine;
                    case ComicData.ProjectType.SHORT:
                        bottomLine += GameManager.Instance.GetTextForKey("CP_select_short");
                        break;
                    case ComicData.ProjectType.LONG:
                        bottomLine += GameManager.Instance.GetTextForKey("CP_follow_guide") + " - ";
                        break;
                    case ComicData.ProjectType.FREE:
                        string project = GameManager.Instance.GetTextForKey("CP_select_custom");
                        // Capitalizes only the first character of the localized text.
                        bottomLine += char.ToUpper(project[0]) + project.Substring(1);
                        break;
                    case ComicData.ProjectType.DISCOVER:
                        bottomLine += GameManager.Instance.GetTextForKey("CP_select_short") + " - ";
                        break;
                    case ComicData.ProjectType.EXPLORE:
                        bottomLine += GameManager.Instance.GetTextForKey("CP_select_waffle") +" - ";
                        break;
                }
                switch (pm.activeComicProject.format)
                {
                    case ComicData.Format.NONE:
                        bottomLine += GameManager.Instance.GetTextForKey("TT_CP_title");
                        break;
                    case ComicData.Format.MEME:
                        bottomLine += GameManager.Instance.GetTextForKey("CP_meme");
                        break;
                    case ComicData.Format.COMIC_STRIP:
                        bottomLine += GameManager.Instance.GetTextForKey("CP_comic_strip");
                        break;
                    case ComicData.Format.YON_KOMA:
                        bottomLine += GameManager.Instance.GetTextForKey("CP_yonkoma");
                        break; ;
                    case ComicData.Format.INFINITE_SCROLLER:
                        bottomLine += GameManager.Instance.GetTextForKey("CP_webtoon");
                        break;
                    case ComicData.Format.BD_STRIP:
                        bottomLine += GameManager.Instance.GetTextForKey("CP_BD_strip");
                        break;
                    case ComicData.Format.WAFFLE:
                        bottomLine += GameManager.Instance.GetTextForKey("CP_gaufrier");
                        break;
                    case ComicData.Format.PORTRAIT_STRIP:
                        bottomLine += GameManager.Instance.GetTextForKey("CP_portrait_strip");
                        break;
                    case ComicData.Format.FREE:
                        bottomLine += "";
                        break;
                    case ComicData.Format.PORTRAIT:
                        bottomLine += GameManager.Instance.GetTextForKey("CP_portrait");
                        break;
                }
                return bottomLine;
            }
            else
            {
                // With no active project the generic TT_CP_title text is returned, with no leading
                // newline even when lineBreak is true.
                return GameManager.Instance.GetTextForKey("TT_CP_title");
            }
        }



        private void RefreshProjectInfos(StateManager.NavBarTabState newState)
        {
            // The new tab is ignored; UpdateProjectInfos reads the current tab from StateManager
            // itself.
            UpdateProjectInfos();
        }
        //mettre à jour les infos du comicProject en cours et les afficher dans la titlebar
        public void UpdateProjectInfos()
        {
            //FOR NAVBAR DISPLAY
            if (StateManager.Instance.GetCurrentTab() == StateManager.NavBarTabState.OPEN_PROJECT)
            {
                // The project-list tab takes priority over any open project: the bar shows a
                // section-style title and an empty info line.
                SetTitleFormat(TitleFormat.Section);
                SetTitle(GameManager.Instance.GetTextForKey("EP_my_projects"));
                if (projectInfos != null)
                    projectInfos.text = "";
            }

            //FOR ACTIVE COMICPROJECT DISPLAY
            else if (pm.isComicProjectSelected)
            {
                // The format is switched before SetTitle and SetInfos because both write to the
                // text chosen by currentTitleFormat.
                SetTitleFormat(TitleFormat.Project);

                SetTitle(pm.activeComicProject.name);
                SetInfos();

                // The character and script buttons appear only off mobile: LONG shows both, SHORT
                // shows only the character button, and every other type hides both.
                if (!GameManager.IsMobileVersion && pm.activeComicProject.projectType == ComicData.ProjectType.LONG)
                {
                    // Both references must be set; if either is missing, neither button is
                    // changed.
                    if (CharacterButton != null && ScriptButton != null)
                    {
                        CharacterButton?.SetActive(true);
                        ScriptButton?.SetActive(true);
                    }
                }
                else if (!GameManager.IsMobileVersion && pm.activeComicProject.projectType == ComicData.ProjectType.SHORT)
                {
                    if (CharacterButton != null && ScriptButton != null)
                    {
                        CharacterButton?.SetActive(true);
                        ScriptButton?.SetActive(false);
                    }
                }
                else
                {
                    if (CharacterButton != null && ScriptButton != null)
                    {
                        CharacterButton?.SetActive(false);
                        ScriptButton?.SetActive(false);
                    }
                }
            }
            else
            {
                // With no project selected, the buttons are hidden and the title falls back to the
                // temporary project being created.
                if (CharacterButton != null && ScriptButton != null)
                {
                    CharacterButton?.SetActive(false);
                    ScriptButton?.SetActive(false);
                }
                // On mobile, or once the temporary project has a type, the bar shows the generic
                // new-project section title; otherwise a named temporary project is shown in
                // Project format, and a null name leaves the bar unchanged.
                if (GameManager.IsMobileVersion || pm.temporaryComicProject.projectType != ComicData.ProjectType.NONE)
                {
                    SetTitleFormat(TitleFormat.Section);

                    SetTitle(GameManager.Instance.GetTextForKey("EP_new_project"));
                    if (projectInfos != null)
                        projectInfos.text = "";
                }

                else if (pm.temporaryComicProject.name != null)
                {
                    SetTitleFormat(TitleFormat.Project);
                    SetTitle(pm.temporaryComicProject.name);
                    // SetInfos reads activeComicProject, not the temporary project, so with no
                    // active project the info line is the TT_CP_title text.
                    SetInfos();
                }
            }

        }

        //Remote les infos du comicProject affichées dans la titlebar
        public void CloseProjectInfos()
        {
            // Goes through SetTitle, so the text lands in placeholder or projectTitle depending on
            // the current format, which is left unchanged.
            SetTitle(GameManager.Instance.GetTextForKey("EP_my_projects"));
            if (projectInfos != null)
                projectInfos.text = "";
        }

        public void EditProjectTitle(string newName)
        {
			// Empty names are ignored. The active project is renamed and written to project.xml
			// under the active project path; a temporary project is only renamed in memory.
			if (newName.Length>0)
            {
                if (pm.activeComicProject != null)
                {
                    pm.activeComicProject.name = newName;
                    SerialisationManager.Save(Path.Combine(ProjectManager.Instance.ActiveProjectPath,"project.xml"), pm.activeComicProject);
                }
                else if (pm.temporaryComicProject != null)
				{
                    pm.temporaryComicProject.name = newName;
                }
                // Keeps the displayed title matched to the new name, even when neither project
                // exists.
                placeholder.text = newName;
            }
		}

        public void OnStartEdit()
        {
            if (placeholder != null && projectTitleInputField != null)
            {
                // Hides the displayed title and seeds the input field with it, so editing starts
                // from the current name.
                placeholder.gameObject.SetActive(false);
                projectTitleInputField.text = placeholder.text;

                // While typing, the four move actions and Delete get empty handlers, and Confirm
                // and Abort clear the EventSystem selection, which deselects the input field;
                // OnEndEdit must unsubscribe the same seven actions.
                InputManager.Subscribe(() => { }, InputManager.InputAction.MoveRight);
                InputManager.Subscribe(() => { }, InputManager.InputAction.MoveLeft);
                InputManager.Subscribe(() => { }, InputManager.InputAction.MoveUp);
                InputManager.Subscribe(() => { }, InputManager.InputAction.MoveDown);
                InputManager.Subscribe(() => { UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null); }, InputManager.InputAction.Confirm);
                InputManager.Subscribe(() => { }, InputManager.InputAction.Delete);
                InputManager.Subscribe(() => { UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null); }, InputManager.InputAction.Abort);
            }
        }
        public void OnEndEdit()
        {
            if (placeholder != null && projectTitleInputField != null)
            {
                // Clears the input so that only the placeholder shows the title again; the new
                // name reaches placeholder through EditProjectTitle.
                projectTitleInputField.text = "";
                placeholder.gameObject.SetActive(true);

                InputManager.UnSubscribe(InputManager.InputAction.MoveRight);
                InputManager.UnSubscribe(InputManager.InputAction.MoveLeft);
                InputManager.UnSubscribe(InputManager.InputAction.MoveUp);
                InputManager.UnSubscribe(InputManager.InputAction.MoveDown);
                InputManager.UnSubscribe(InputManager.InputAction.Confirm);
                InputManager.UnSubscribe(InputManager.InputAction.Delete);
                InputManager.UnSubscribe(InputManager.InputAction.Abort);
            }
        }
        
        private void SetTitle(string title)
        {
            if (currentTitleFormat == TitleFormat.Project)
            {
                // In Project format the title goes to placeholder, and projectTitle keeps its
                // previous text.
                placeholder.text = title;
            }
            else if (currentTitleFormat == TitleFormat.Section)
                projectTitle.text = title;
        }

        private void SetInfos()
        {
            // In Section format the bottom line is appended to projectTitle after a newline, so
            // SetTitle must run first or the line piles onto the old title.
            if (currentTitleFormat == TitleFormat.Project)
                projectInfos.text = GetProjectBottomLine();
            else if (currentTitleFormat == TitleFormat.Section)
                projectTitle.text += GetProjectBottomLine(true);
        }
    }
}
