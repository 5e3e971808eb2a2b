/*
 * Shows project state in a single legacy Text: the same ProjectManager, StateManager and
 * LocalizationManager events lead to UpdateProjectInfos, which writes either a section title or
 * the project name followed by a localized type and format line. There is no title editing and no
 * format switching, and CloseProjectInfos resets the text to the project-list title.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PELVOTIX;
using UnityEngine.Localization;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;


namespace PELVOTIX.Navigation
{
    public class ProjectBarMobile : MonoBehaviour
    {
        [SerializeField] Text projectTitle;

        [SerializeField] GameObject shortIcon;
        [SerializeField] GameObject freeIcon;

        ProjectManager pm;

        [SerializeField] GameObject CharacterButton;
        [SerializeField] GameObject ScriptButton;

        /// <summary>
        /// Handlers added here are removed one for one in OnDestroy, because the events are reached
        /// through their types and outlive this component.
        /// </summary>
        private void Start()
        {
            pm = ProjectManager.Instance;
            ProjectManager.OnProjectOpened += HandleProjectOpened;
            ProjectManager.OnPartialProjectCreated += UpdateProjectInfos;
            ProjectManager.OnFormatSelected += UpdateProjectInfos;
            StateManager.OnTabChanged += RefreshProjectInfos;
            ProjectManager.OnProjectClosed  += HandleProjectClosed;

            LocalizationManager.OnLanguageChanged += UpdateProjectInfos;

            // Starts on the project-list title until an event refreshes it.
            CloseProjectInfos();
        }

        private void OnDestroy()
        {
            ProjectManager.OnProjectOpened -= HandleProjectOpened;
            ProjectManager.OnPartialProjectCreated -= UpdateProjectInfos;
            ProjectManager.OnFormatSelected -= UpdateProjectInfos;
            StateManager.OnTabChanged -= RefreshProjectInfos;
            ProjectManager.OnProjectClosed -= HandleProjectClosed;
            LocalizationManager.OnLanguageChanged -= UpdateProjectInfos;
        }

        /// <summary>
        /// The passed project is not used; the refresh reads the state from ProjectManager.
        /// </summary>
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

        //recupérer l'info à afficher en dessous du nom du projet dans la titlebar
        public string GetProjectBottomLine()
        {
            // This version always starts with a newline, because the result is appended straight
            // after the project name in the same Text. E.g. a SHORT project in MEME format yields
            // a newline, the CP_select_short text, then the CP_meme text, with no separator
            // between them.
            string bottomLine = "";

            if (pm.activeComicProject != null)
            {
                bottomLine = "\n";
                switch (pm.activeComicProject.projectType)
                {
                    // A NONE type returns right after its text, so no format text is added.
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
                        // Upper-cases only the first character of the localized text.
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
                // With no active project the result is empty, so the name shows alone.
                return "";
            }

        }



        private void RefreshProjectInfos(StateManager.NavBarTabState newState)
        {
            // The tab argument is ignored; the current tab is read back from StateManager.
            UpdateProjectInfos();
        }
        //mettre à jour les infos du comicProject en cours et les afficher dans la titlebar
        public void UpdateProjectInfos()
        {
            //FOR NAVBAR DISPLAY
            if (StateManager.Instance.GetCurrentTab() == StateManager.NavBarTabState.OPEN_PROJECT)
            {
                // The project-list tab takes priority over any open project.
                projectTitle.text = GameManager.Instance.GetTextForKey("EP_my_projects");
            }

            //FOR ACTIVE COMICPROJECT DISPLAY
            else if (pm.isComicProjectSelected)
            {
                // E.g. a project named "Ch1" of type LONG in WAFFLE format reads "Ch1", a line
                // break, the CP_follow_guide text, " - ", then the CP_gaufrier text.
                projectTitle.text = pm.activeComicProject.name + GetProjectBottomLine();

                // Off mobile, LONG shows both buttons, SHORT shows only the character button, and
                // every other type hides both; on mobile this always reaches the branch that hides
                // both.
                if (!GameManager.IsMobileVersion && pm.activeComicProject.projectType == ComicData.ProjectType.LONG)
                {
                    // Both references must be set; if either is missing, neither button changes.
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
                // With no project selected, the buttons are hidden and the title describes the
                // project being created.
                if (CharacterButton != null && ScriptButton != null)
                {
                    CharacterButton?.SetActive(false);
                    ScriptButton?.SetActive(false);
                }
                // On mobile, or once a type is chosen, the generic new-project title is shown;
                // otherwise the temporary project's name is shown with no info line.
                if (GameManager.IsMobileVersion || pm.temporaryComicProject.projectType != ComicData.ProjectType.NONE)
                {
                    projectTitle.text = GameManager.Instance.GetTextForKey("EP_new_project");
                }

                else
                {
                    projectTitle.text = pm.temporaryComicProject.name;
                }
            }

        }

        //Remote les infos du comicProject affichées dans la titlebar
        public void CloseProjectInfos()
        {
            // This resets only the text and leaves the character and script buttons as they are.
            projectTitle.text = GameManager.Instance.GetTextForKey("EP_my_projects");
        }
    }
}
