/*
 * Manages comic and avatar projects stored as folders under the active user's Projects directory:
 * it scans them into lists, creates new ones, opens, saves and closes the active comic project,
 * and deletes projects. A new comic project is built in two steps: CreateNewComicProject fills
 * temporaryComicProject, then one of the New*Project methods sets its type and CreateComicProject
 * writes its folders, project.xml and a starter Script.xml before opening it. Opening makes it
 * activeComicProject, loads its script, picks a UserFlow from the project type and remaps the
 * saved creation step. While a project is active, every save and load goes through
 * ActiveProjectPath, which is derived from it, and ProjectStepChange, subscribed in Awake, keeps
 * its creationStepState current. Static events tell other components when the project lists, the
 * active project or its format change.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using PELVOTIX.Serialization.Script;
using PELVOTIX.Avatar;
using UnityEngine.Analytics;

namespace PELVOTIX.Navigation
{
    /// <summary>
    /// Holds the project lists and the open comic project; the first instance to run Awake becomes
    /// Instance.
    /// </summary>
    public class ProjectManager : MonoBehaviour
    {
        /// <summary>
        /// UnityEvent subclass carrying a ComicData, marked Serializable so Unity can show and wire
        /// it in the Inspector.
        /// </summary>
        [Serializable] public class ProjectEvent : UnityEvent<ComicData> { }

        // Data
        private static ProjectManager instance;
        /// <summary>
        /// UpdateAvailableProjects replaces both lists with new List objects on every scan, so a
        /// reference held to an older list goes stale.
        /// </summary>
        public List<AvatarData> availableAvatarProjects = new List<AvatarData>();
        /// <summary>
        /// After a full scan this is sorted by descending lastSaved; CreateComicProject also
        /// appends each project it creates.
        /// </summary>
        public List<ComicData> availableComicProjects = new List<ComicData>();
        /// <summary>
        /// The open project, or null when none is open; isComicProjectSelected and
        /// ActiveProjectPath both derive from it.
        /// </summary>
        [SerializeField] public ComicData activeComicProject;
        /// <summary>
        /// Storyboard of the open project, read from and written to Script.xml in the project
        /// folder.
        /// </summary>
        [SerializeField] public ScriptData activeScript;
        /// <summary>
        /// Project being assembled before it is written to disk; OpenProject replaces it with an
        /// empty ComicData once a project becomes active.
        /// </summary>
        [SerializeField] public ComicData temporaryComicProject { get; private set; }

        /// <summary>
        /// Flows assigned in the Inspector; OpenProject picks one by project type, mapping FREE,
        /// LONG, SHORT, DISCOVER and EXPLORE to the free, long, short, discovery and explore flows.
        /// </summary>
        [SerializeField] private UserFlow freeFlow;
        [SerializeField] private UserFlow longFlow;
        [SerializeField] private UserFlow shortFlow;
        [SerializeField] private UserFlow discoveryFlow;
        [SerializeField] private UserFlow exploreFlow;

        /// <summary>
        /// Project list item currently highlighted; FocusProject deselects it before selecting
        /// another.
        /// </summary>
        private ProjectItem focusedProject;

        // Event management
        public delegate void ProjectsUpdateAction();
        /// <summary>
        /// Raised after UpdateAvailableProjects rebuilds the lists, and again by CreateComicProject
        /// after its rescan.
        /// </summary>
        public static event ProjectsUpdateAction OnProjectsAvailableUpdated;
        /// <summary>
        /// Raised by CreateComicProject; the rescan during creation happens only when this event
        /// has subscribers.
        /// </summary>
        public static event ProjectsUpdateAction OnComicProjectsAvailableAdded;
        public static event ProjectsUpdateAction OnAvatarProjectsAvailableAdded;
        /// <summary>
        /// Raised when CreateNewComicProject has filled temporaryComicProject with an id whose
        /// folder is free.
        /// </summary>
        public static event ProjectsUpdateAction OnPartialProjectCreated;
        /// <summary>
        /// Raised after SetActiveProjectFormat has saved the new format.
        /// </summary>
        public static event ProjectsUpdateAction OnFormatSelected;
        /// <summary>
        /// Raised at the end of CloseActiveProject, after activeComicProject has been cleared.
        /// </summary>
        public static event ProjectsUpdateAction OnCloseActiveProject;
        public static event ProjectsUpdateAction OnOpenProject; // used by share button

        public delegate void ActiveProjectAction(ComicData project);
        /// <summary>
        /// OnProjectOpened carries the project once OpenProject has made it active; OnProjectClosed
        /// carries it before CloseActiveProject clears it.
        /// </summary>
        public static event ActiveProjectAction OnProjectOpened;
        public static event ActiveProjectAction OnProjectClosed;

        // Internals
        private bool isInitialised;

        /// <summary>
        /// Set by the first ProjectManager whose Awake runs.
        /// </summary>
        public static ProjectManager Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Resolves to ActiveUserPath/Projects/&lt;id&gt;, e.g. id "a1b2c3" gives
        /// .../Projects/a1b2c3; it is empty when no project is open or its id is null or empty.
        /// </summary>
        public string ActiveProjectPath
        {
            get
            {
                if (isComicProjectSelected && activeComicProject.id != null && activeComicProject.id != "")
                    return Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", activeComicProject.id);
                else
                    return "";
            }
            private set { }
        }

        public bool isComicProjectSelected
        {
            get
            {
                return activeComicProject != null;
            }
        }

        // Unity Events
        private void Awake()
        {
            // The first instance becomes Instance; any later one destroys this component.
            if (instance == null)
                instance = this;
            else
                DestroyImmediate(this);

            // Initialisation
            availableAvatarProjects = new List<AvatarData>();
            // Both lists start empty and are filled when UpdateAvailableProjects scans the user's
            // Projects folder.
            availableComicProjects = new List<ComicData>();
            activeComicProject = null;

            // Each step change reported by StateManager is recorded into a project's
            // creationStepState by ProjectStepChange.
            StateManager.OnStepChanged += ProjectStepChange;
        }

        /// <summary>
        /// Only the mobile build scans projects on start; on other builds the lists are first built
        /// when ChangeUser or another caller runs UpdateAvailableProjects.
        /// </summary>
        private void Start()
        {
            // update projects at start
            if (GameManager.IsMobileVersion)
                UpdateAvailableProjects();
        }
        #region Project Manager static

        // Check if a folder has the correct structure to be a pelvotix project
        private bool VerifyComicProject(string path)
        {
            // A null or empty path, which is what ActiveProjectPath returns when no project is
            // open, never counts as a project.
            if (path == null || path == "")
                return false;

            // project.xml alone marks a comic project; missing Pages and Exports folders are then
            // created, so this check also repairs the folder layout as a side effect.
            if (File.Exists(Path.Combine(path, "project.xml")))
            {
                if (!Directory.Exists(Path.Combine(path, "Pages")))
                    Directory.CreateDirectory(Path.Combine(path, "Pages"));

                if (!Directory.Exists(Path.Combine(path, "Exports")))
                    Directory.CreateDirectory(Path.Combine(path, "Exports"));

                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills temporaryComicProject with defaults and checks that its folder is free, writing
        /// nothing to disk. Returns false when a folder with the new id already exists, and
        /// temporaryComicProject still holds the rejected data in that case.
        /// </summary>
        private bool CreateNewComicProject(string projectName, ComicData.Format format = ComicData.Format.NONE)
        {
            temporaryComicProject = new ComicData();

            // First 6 letters of unique system ID
            temporaryComicProject.id = Guid.NewGuid().ToString().Substring(0, 6);
            temporaryComicProject.name = projectName;
            temporaryComicProject.lastSaved = DateTime.Now.ToString();
            // -1 means no script is linked yet; projectType stays NONE until a New*Project method
            // sets it.
            temporaryComicProject.scriptId = -1;
            temporaryComicProject.description = "";
            temporaryComicProject.projectType = ComicData.ProjectType.NONE;
            temporaryComicProject.charactersId = new List<Guid>();
            temporaryComicProject.format = format;

            if (Directory.Exists(Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", temporaryComicProject.id)))
            {
                Debug.Log("project already exist");
                return false;
            }

            // ALERT MANAGER: UPDATE OK
            OnPartialProjectCreated?.Invoke();

            return true;
        }

        /// <summary>
        /// Needs a prior CreateNewComicProject, since it writes into temporaryComicProject.
        /// </summary>
        private void SetNewComicProjectType(ComicData.ProjectType type)
        {
            temporaryComicProject.projectType = type;
        }

        /// <summary>
        /// All New*Project methods follow one order: set the type, write and open the project, then
        /// log a "New_Project" analytics event whose Type names the kind of project.
        /// </summary>
        public void NewShortProject()
        {
            SetNewComicProjectType(ComicData.ProjectType.SHORT);
            CreateComicProject();

            // ANALYTICS
            string eventName = "New_Project";
            Dictionary<string, object> eventData = new Dictionary<string, object>();
            eventData.Add("Type", "Short");
            Analytics.CustomEvent(eventName, eventData);
        }

        public void NewExploreProject()
        {
            SetNewComicProjectType(ComicData.ProjectType.EXPLORE);
            CreateComicProject();

            // ANALYTICS
            string eventName = "New_Project";
            Dictionary<string, object> eventData = new Dictionary<string, object>();
            eventData.Add("Type", "Explore");
            Analytics.CustomEvent(eventName, eventData);
        }

        public void NewDiscoverProject()
        {
            SetNewComicProjectType(ComicData.ProjectType.DISCOVER);
            CreateComicProject();

            // ANALYTICS
            string eventName = "New_Project";
            Dictionary<string, object> eventData = new Dictionary<string, object>();
            eventData.Add("Type", "Discover");
            Analytics.CustomEvent(eventName, eventData);
        }

        public void NewLongProject()
        {
            SetNewComicProjectType(ComicData.ProjectType.LONG);
            CreateComicProject();

            // ANALYTICS
            string eventName = "New_Project";
            Dictionary<string, object> eventData = new Dictionary<string, object>();
            eventData.Add("Type", "Long");
            Analytics.CustomEvent(eventName, eventData);
        }

        /// <summary>
        /// Called when a new comic project is created.
        /// WARNING: this method should only me called via the UI.
        /// </summary>
        public void NewFreeProject()
        {
            // Free projects also force the FREE format, overriding any format passed to
            // CreateNewComicProject.
            SetNewComicProjectType(ComicData.ProjectType.FREE);
            temporaryComicProject.format = ComicData.Format.FREE;
            CreateComicProject();

            // ANALYTICS
            string eventName = "New_Project";
            Dictionary<string, object> eventData = new Dictionary<string, object>();
            eventData.Add("Type", "Free");
            Analytics.CustomEvent(eventName, eventData);
        }

        /// <summary>
        /// Writes temporaryComicProject to disk and opens it: the folders Pages, Exports,
        /// Exports/Thumbnails and Exports/Pages, then project.xml, then a Script.xml holding one
        /// page with one frame with one bubble, each numbered 1.
        /// </summary>
        private void CreateComicProject()
        {
            string projectPath = Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", temporaryComicProject.id);

            Directory.CreateDirectory(projectPath);
            Directory.CreateDirectory(Path.Combine(projectPath, "Pages"));
            Directory.CreateDirectory(Path.Combine(projectPath, "Exports"));
            Directory.CreateDirectory(Path.Combine(projectPath, "Exports", "Thumbnails"));
            Directory.CreateDirectory(Path.Combine(projectPath, "Exports", "Pages"));

            // Saving default data
            SerialisationManager.Save(Path.Combine(projectPath, "project.xml"), temporaryComicProject);
            // Appended here, but when the rescan below runs it replaces the list with what is on
            // disk, which by then includes this project.xml.
            availableComicProjects.Add(temporaryComicProject);

            ScriptData newProjectScript = new ScriptData();
            PageScript newpage = new PageScript();
            newpage.number = 1;
            newpage.frameScripts = new List<FrameScript>();
            FrameScript newframe = new FrameScript();
            newframe.number = 1;
            newframe.bubbleScripts = new List<BubbleScript>();
            BubbleScript newbubble = new BubbleScript();
            newbubble.number = 1;
            newframe.bubbleScripts.Add(newbubble);
            newpage.frameScripts.Add(newframe);
            newProjectScript.storyboard.Add(newpage);
            SerialisationManager.Save(Path.Combine(projectPath, "Script.xml"), newProjectScript);
            // Set directly as the active script; OpenProject then reloads it from the Script.xml
            // just saved.
            activeScript = newProjectScript;


            // The rescan and OnProjectsAvailableUpdated happen only when
            // OnComicProjectsAvailableAdded has subscribers; otherwise availableComicProjects only
            // gains the appended entry.
            if (OnComicProjectsAvailableAdded != null)
            {
                OnComicProjectsAvailableAdded.Invoke();

                UpdateAvailableProjects();

                if (OnProjectsAvailableUpdated != null)
                    OnProjectsAvailableUpdated.Invoke();
            }


            // temporaryComicProject is passed in before OpenProject resets it, so the new project
            // is what becomes active.
            OpenProject(temporaryComicProject);
        }

        /// <summary>
        /// On mobile a free id leads straight to a short project and a collision shows the
        /// TO_name_exists toast. Elsewhere only temporaryComicProject is prepared, and nothing
        /// reaches disk until a New*Project method runs.
        /// </summary>
        public void NewProject(string name, ComicData.Format format = ComicData.Format.NONE)
        {
            if (GameManager.IsMobileVersion)
            {
                if (CreateNewComicProject(name, format))
                {
                    NewShortProject(); // create a short project 
                }
                else
                    ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_name_exists"), ToastManager.ToastStyle.Alert);
            }
            else
                CreateNewComicProject(name, format);
        }

        /// <summary>
        /// Makes targetProject active, loads its script, switches the user flow and rewrites
        /// creationStepState to the step the project should resume at, then raises OnProjectOpened.
        /// </summary>
        private void OpenProject(ComicData targetProject)
        {
            // Must come before LoadActiveScript, whose path comes from ActiveProjectPath and
            // therefore from activeComicProject.
            activeComicProject = targetProject;
            LoadActiveScript();

            // Reset the temporary project
            temporaryComicProject = new ComicData();

            // The step is stored as an int in the project data and cast back to the enum here.
            StateManager.ProjectCreationStep lastStep = (StateManager.ProjectCreationStep)activeComicProject.creationStepState;

            // The current flow is applied again first; the five listed types then replace it,
            // while any other type, such as NONE, keeps it.
            if (StateManager.Instance.CurrentProjectFlow != null)
                StateManager.Instance.ChangeUserFlow(StateManager.Instance.CurrentProjectFlow);


            // OPEN CORRECT WORKFLOW BASED ON TYPE OF PROJECT
            if (activeComicProject.projectType == ComicData.ProjectType.LONG)
            {
                StateManager.Instance.ChangeUserFlow(longFlow);

                // Long projects reopen at project level rather than on a single page, and a
                // composing step reopens at format choice; e.g. a saved EDITION_PAGE becomes
                // EDITION_PROJECT.
                if (lastStep == StateManager.ProjectCreationStep.EDITION_PAGE)
                    lastStep = StateManager.ProjectCreationStep.EDITION_PROJECT;
                else if (lastStep == StateManager.ProjectCreationStep.COMPOSING)
                    lastStep = StateManager.ProjectCreationStep.ANY_FORMAT;

                // Infinite scrollers go back to page edition, so a long INFINITE_SCROLLER project
                // saved at EDITION_PAGE ends at EDITION_PAGE after both remaps.
                if (activeComicProject.format == ComicData.Format.INFINITE_SCROLLER && lastStep == StateManager.ProjectCreationStep.EDITION_PROJECT)
                    lastStep = StateManager.ProjectCreationStep.EDITION_PAGE;
            }
            else if (activeComicProject.projectType == ComicData.ProjectType.FREE)
            {
                StateManager.Instance.ChangeUserFlow(freeFlow);

                if (lastStep == StateManager.ProjectCreationStep.EDITION_PAGE)
                    lastStep = StateManager.ProjectCreationStep.EDITION_PROJECT;
            }
            else if (activeComicProject.projectType == ComicData.ProjectType.SHORT)
            {
                StateManager.Instance.ChangeUserFlow(shortFlow);

                // Short projects do the reverse and resume at page level.
                if (lastStep == StateManager.ProjectCreationStep.EDITION_PROJECT)
                    lastStep = StateManager.ProjectCreationStep.EDITION_PAGE;
            }
            else if (activeComicProject.projectType == ComicData.ProjectType.EXPLORE)
            {
                StateManager.Instance.ChangeUserFlow(exploreFlow);

                // Same as long projects, except that a composing step maps to LONG_FORMAT.
                if (lastStep == StateManager.ProjectCreationStep.EDITION_PAGE)
                    lastStep = StateManager.ProjectCreationStep.EDITION_PROJECT;
                else if (lastStep == StateManager.ProjectCreationStep.COMPOSING)
                    lastStep = StateManager.ProjectCreationStep.LONG_FORMAT;
            }
            else if (activeComicProject.projectType == ComicData.ProjectType.DISCOVER)
            {
                StateManager.Instance.ChangeUserFlow(discoveryFlow);
            }

            // Make sure that mobile user only start from page edit
            if (GameManager.IsMobileVersion)
                lastStep = StateManager.ProjectCreationStep.EDITION_PAGE;

            // On mobile every remap above has just been overridden to EDITION_PAGE; the result is
            // written back so OpenExistingProject's GoToStep reads it.
            activeComicProject.creationStepState = (int)lastStep;

            OnProjectOpened(activeComicProject);
        }

        // Encapsulation of the data
        public void SaveActiveProject()
        {
            // Does nothing without an active project. Otherwise it saves pages, script and local
            // assets, then writes project.xml again so the new timestamp and downloadProject =
            // false are stored.
            if (activeComicProject != null)
            {
                activeComicProject.lastSaved = DateTime.Now.ToString();

                SavePages();
                SaveActiveScript();
                AssetManager.instance.SaveLocalAssets();

                activeComicProject.downloadProject = false;

                // Written only if the folder still has project.xml; VerifyComicProject also
                // recreates missing Pages and Exports folders.
                if (VerifyComicProject(ActiveProjectPath))
                {
                    SerialisationManager.Save(
                        Path.Combine(ActiveProjectPath, "project.xml"),
                        activeComicProject);
                }
                else
                    Debug.Log("PROJECT COULD NOT BE VERIFIED");
            }
        }

        /// <summary>
        /// Saves project.xml and Script.xml but not the pages, then clears the active project. The
        /// switch to the open-project tab and the NEW_PROJECT step happens even when no project was
        /// open.
        /// </summary>
        public void CloseActiveProject()
        {
            if (activeComicProject != null)
            {
                activeComicProject.lastSaved = DateTime.Now.ToString();

                if (VerifyComicProject(ActiveProjectPath))
                {
                    SerialisationManager.Save(Path.Combine(ActiveProjectPath, "project.xml"), activeComicProject);
                }

                SaveActiveScript();

                // Raised before activeComicProject is cleared so listeners still receive the
                // project.
                if (OnProjectClosed != null)
                    OnProjectClosed(activeComicProject);

                activeComicProject = null;

                // ALERT MANAGER: UPDATE OK
                OnCloseActiveProject?.Invoke();
            }

            StateManager.Instance.DisplayTab(StateManager.NavBarTabState.OPEN_PROJECT);

            StateManager.Instance.GoToStep(StateManager.ProjectCreationStep.NEW_PROJECT);
        }

        public void OpenExistingProject(ComicData targetProject)
        {
            // The opening runs inside the callback given to SetLoadingStatus, and loading is
            // switched off at its end.
            LoadingManager.Instance.SetLoadingStatus(true,
            delegate ()
            {
                OpenProject(targetProject);
                // targetProject is now activeComicProject, so this reads the step that OpenProject
                // has just remapped.
                StateManager.Instance.GoToStep((StateManager.ProjectCreationStep)(targetProject.creationStepState));

                LoadingManager.Instance.SetLoadingStatus(false);
            });
        }

        // Public functions
        public void AddCharacterToActiveProject(Guid id)
        {
            // Appends the id without checking for duplicates and saves project.xml at once.
            if (isComicProjectSelected)
            {
                activeComicProject.lastSaved = DateTime.Now.ToString();
                activeComicProject.charactersId.Add(id);

                SerialisationManager.Save(
                    Path.Combine(ActiveProjectPath, "project.xml"),
                    activeComicProject);
            }
        }

        // Public functions
        public void SaveActiveScript()
        {
            // With no active project nothing is saved.
            if (isComicProjectSelected)
            {
                SerialisationManager.Save(
                    Path.Combine(ActiveProjectPath, "Script.xml"),
                    activeScript);
            }
        }

        /// <summary>
        /// When Script.xml is missing this builds the same one-page, one-frame, one-bubble script
        /// that CreateComicProject writes, held in memory until SaveActiveScript stores it.
        /// </summary>
        public void LoadActiveScript()
        {
            string path = Path.Combine(ActiveProjectPath, "Script.xml");
            if (File.Exists(path))
            {
                SerialisationManager.Load(path, out activeScript);
            }
            else
            {
                activeScript = new ScriptData();
                PageScript newpage = new PageScript();
                newpage.number = 1;
                newpage.frameScripts = new List<FrameScript>();
                FrameScript newframe = new FrameScript();
                newframe.number = 1;
                newframe.bubbleScripts = new List<BubbleScript>();
                BubbleScript newbubble = new BubbleScript();
                newbubble.number = 1;
                newframe.bubbleScripts.Add(newbubble);
                newpage.frameScripts.Add(newframe);
                activeScript.storyboard.Add(newpage);
            }
        }

        /// <summary>
        /// This and the other SetActiveProject* setters need an open project, refresh lastSaved,
        /// change one field and save project.xml right away.
        /// </summary>
        public void SetActiveProjectCaseSize(int newSize)
        {
            activeComicProject.lastSaved = DateTime.Now.ToString();
            activeComicProject.caseSize = newSize;

            SerialisationManager.Save(
                    Path.Combine(ActiveProjectPath, "project.xml"),
                    activeComicProject);
        }

        public void SetActiveProjectFormat(ComicData.Format format)
        {
            activeComicProject.lastSaved = DateTime.Now.ToString();
            activeComicProject.format = format;

            SerialisationManager.Save(
                    Path.Combine(ActiveProjectPath, "project.xml"),
                    activeComicProject);

            // ALERT MANAGER: UPDATE OK!
            OnFormatSelected?.Invoke();

            // ANALYTICS
            string eventName = "Format_Pick";
            // Logs a "Format_Pick" event carrying the format's enum name.
            Dictionary<string, object> eventData = new Dictionary<string, object>();
            eventData.Add("Type", format.ToString());
            Analytics.CustomEvent(eventName, eventData);
        }

        public void SetActiveProjectOrientation(bool vertical)
        {
            activeComicProject.lastSaved = DateTime.Now.ToString();
            activeComicProject.isOrientationVertical = vertical;

            SerialisationManager.Save(
                    Path.Combine(ActiveProjectPath, "project.xml"),
                    activeComicProject);
        }
        public void SetActiveProjectReadingSense(bool leftToRight)
        {
            activeComicProject.lastSaved = DateTime.Now.ToString();
            activeComicProject.isReadingLeftToRigth = leftToRight;

            SerialisationManager.Save(
                    Path.Combine(ActiveProjectPath, "project.xml"),
                    activeComicProject);
        }

        // Event management
        public void ProjectStepChange(StateManager.ProjectCreationStep step)
        {
            // With no active project, the step is recorded on the project still being created.
            if (isComicProjectSelected)
                activeComicProject.creationStepState = (int)step;
            else
                temporaryComicProject.creationStepState = (int)step;
        }

        // Used to detect what type of project is currently active
        public bool IsShortProject()
        {
            // Decided by format, not projectType: MEME, COMIC_STRIP, YON_KOMA, PORTRAIT_STRIP and
            // PORTRAIT count as short; false when no project is open.
            if (activeComicProject != null &&
                (activeComicProject.format == ComicData.Format.MEME ||
                 activeComicProject.format == ComicData.Format.COMIC_STRIP ||
                 activeComicProject.format == ComicData.Format.YON_KOMA ||
                 activeComicProject.format == ComicData.Format.PORTRAIT_STRIP ||
                 activeComicProject.format == ComicData.Format.PORTRAIT))
                return true;
            return false;
        }

        /// <summary>
        /// Coroutine that turns each linked character's profile image into a local asset of the
        /// active project, yielding one frame per character id. Callback runs at the end even when
        /// no project is selected.
        /// </summary>
        public IEnumerator ConvertCharactersToAssets(Action Callback = null)
        {
            if (isComicProjectSelected)
            {
                int i = 0;
                // ADD ALL CHARACTER PROJECTS
                foreach (Guid guid in activeComicProject.charactersId)
                {
                    // Ids with no matching character are skipped but still take a frame.
                    CharacterData data = CharacterManager.Instance.FindCharacterFromId(guid);
                    if (data != null)
                    {
                        AssetSourceData newProfileAssetSource = new AssetSourceData();
                        newProfileAssetSource.id = Guid.NewGuid();
                        newProfileAssetSource.isGallica = false;

                        if (File.Exists(data.GetProfilePath()))
                        {
                            byte[] bytes = File.ReadAllBytes(data.GetProfilePath());
                            // i advances for every character whose profile file exists, before the
                            // existence check, so names stay distinct; e.g. the first such
                            // character, named Ana, gives "AnaCharacter_0.png".
                            string name = data.name + "Character_" + i++ + ".png";

                            // An asset already present in LocalAssets under that name is not added
                            // again.
                            if (!File.Exists(Path.Combine(Instance.ActiveProjectPath, "LocalAssets", name)))
                            {
                                //create an asset for every character that is worn by the avatar
                                newProfileAssetSource.sourceAdress = name;

                                // LoadImage resizes the 0×0 texture to the decoded image's size.
                                Texture2D loadTexture = new Texture2D(0, 0);
                                loadTexture.LoadImage(bytes);

                                AssetManager.instance.AddNewLocalAsset(newProfileAssetSource, loadTexture);
                                Destroy(loadTexture);
                            }
                        }
                    }
                    yield return null;
                }
            }
            Callback?.Invoke();
        }

        /********************/
        /* Pages management */
        /********************/

        public void SavePages()
        {
            // pagesId is rebuilt from Pages so its order matches the in-memory page order, which
            // LoadPages restores.
            activeComicProject.pagesId = new List<Guid>();

            foreach (PageData curData in activeComicProject.Pages)
            {
                activeComicProject.pagesId.Add(curData.id);
                // Each page is stored in binary form as Pages/<page id>.pelvotix.
                SerialisationManager.SaveBinary(Path.Combine(ActiveProjectPath, "Pages", curData.id.ToString() + ".pelvotix"), curData);
            }

            // project.xml is written last so it holds the new pagesId.
            SerialisationManager.Save(
                Path.Combine(ActiveProjectPath, "project.xml"),
                activeComicProject);
        }

        // To ensure that the text file includes files for each page in the project
        public bool CheckPages()
        {
            // Returns false when the Pages folder is missing or any page in memory has no
            // .pelvotix file; an empty page list with an existing folder returns true.
            string pagesFolder = Path.Combine(ActiveProjectPath, "Pages");
            if (Directory.Exists(pagesFolder))
                foreach (PageData curData in activeComicProject.Pages)
                {
                    if (!File.Exists((Path.Combine(pagesFolder, curData.id.ToString() + ".pelvotix"))))
                        return false;
                }
            else
                return false;
            return true;
        }

        public void LoadPages()
        {
            string pagesFolder = Path.Combine(ActiveProjectPath, "Pages");

            // Pages is replaced before loading, so any pages already in memory are dropped.
            activeComicProject.Pages = new List<PageData>();

            if (Directory.Exists(pagesFolder))
            {
                foreach (Guid guid in activeComicProject.pagesId)
                {
                    // Ids whose file is missing are logged and skipped, so the loaded list can be
                    // shorter than pagesId.
                    if (File.Exists(Path.Combine(pagesFolder, guid.ToString() + ".pelvotix")))
                    {
                        SerialisationManager.LoadBinary(Path.Combine(pagesFolder, guid.ToString() + ".pelvotix"), out PageData loadedPage);
                        // Appended in pagesId order.
                        AddPage(loadedPage);
                    }
                    else
                        Debug.LogWarning("Fichier page non trouvé. id page:" + guid.ToString());
                }
            }
            else
            {
                Debug.Log("No Directory");
                // A missing Pages folder is created, and the project is left with no pages.
                Directory.CreateDirectory(pagesFolder);
            }
        }

        // PAGES MANAGEMENT
        public void AddPage(PageData page, int order = -1)
        {
            // A page already in the list is ignored. A negative order appends it; an order above
            // Count makes List.Insert throw ArgumentOutOfRangeException.
            if (!activeComicProject.Pages.Contains(page))
            {
                if (order < 0)
                    order = activeComicProject.Pages.Count;

                activeComicProject.Pages.Insert(order, page);
            }
        }

        public void RemovePage(PageData page)
        {
            if (activeComicProject.Pages.Contains(page))
            {
                activeComicProject.Pages.Remove(page);
            }
        }

        /// <summary>
        /// newPos is a position in the list before removal, so the page lands in front of the page
        /// that was at newPos.
        /// </summary>
        public void MovePage(PageData page, int newPos)
        {
            if (activeComicProject.Pages.Contains(page))
            {
                int i = activeComicProject.Pages.FindIndex(x => x == page);
                // Moving forward shifts the target left by one because removal closes the gap: in
                // [A,B,C,D], moving A to 3 gives newPos 2, removal leaves [B,C,D] and insertion
                // gives [B,C,A,D].
                if (i >= 0)
                {
                    // BUG FIX
                    if (i < newPos)
                        newPos--;

                    activeComicProject.Pages.RemoveAt(i);
                    activeComicProject.Pages.Insert(newPos, page);

                }
            }
        }
        #endregion

        #region Avatar Project Manager


        /// <summary>
        /// Creates the folder and its Exports subfolder only if they are missing, appending
        /// avatarData in that case; avatarProject.xml is written either way, then
        /// UpdateAvailableProjects rescans the active user's folder.
        /// </summary>
        public void CreateAvatarProject(string userPath, AvatarData avatarData)
        {
            string newProjectPath = Path.Combine(userPath, "Projects", avatarData.id);

            if (!Directory.Exists(newProjectPath))
            {
                Directory.CreateDirectory(newProjectPath);
                Directory.CreateDirectory(Path.Combine(newProjectPath, "Exports"));

                availableAvatarProjects.Add(avatarData);
            }

            SerialisationManager.Save(Path.Combine(newProjectPath, "avatarProject.xml"), avatarData);

            UpdateAvailableProjects();
        }

        /// <summary>
        /// Stores a version under Projects/&lt;originalAvatarId&gt;/Version/&lt;new id&gt; with its
        /// own Exports folder and avatarProject.xml. UpdateAvailableProjects looks only at direct
        /// children of Projects, so it does not list these versions.
        /// </summary>
        public void CreateSubAvatarProject(string userPath, string originalAvatarId, AvatarData newAvatarData)
        {
            string avatarProjectFolderPath = Path.Combine(userPath, "Projects", originalAvatarId);
            if (Directory.Exists(avatarProjectFolderPath))
            {
                string projectVersionFolderPath = Path.Combine(avatarProjectFolderPath, "Version");
                if (!Directory.Exists(projectVersionFolderPath))
                {
                    Directory.CreateDirectory(projectVersionFolderPath);
                }

                projectVersionFolderPath = Path.Combine(projectVersionFolderPath, newAvatarData.id);
                Directory.CreateDirectory(projectVersionFolderPath);
                Directory.CreateDirectory(Path.Combine(projectVersionFolderPath, "Exports"));

                SerialisationManager.Save(Path.Combine(projectVersionFolderPath, "avatarProject.xml"), newAvatarData);
            }
            else
                Debug.LogError("try add a sub projet but directory doesn't exist in: " + avatarProjectFolderPath);
        }

        // Check if a folder has the correct structure to be a pelvotix project
        private bool VerifyAvatarProject(string path)
        {
            if (path == null || path == "")
                return false;

            // avatarProject.xml marks an avatar project; a missing Exports folder is created as a
            // side effect.
            if (File.Exists(Path.Combine(path, "avatarProject.xml")))
            {
                if (!Directory.Exists(Path.Combine(path, "Exports")))
                    Directory.CreateDirectory(Path.Combine(path, "Exports"));

                return true;
            }
            return false;
        }

        #endregion

        /**************************/
        /**  Project Management  **/
        /**************************/
        public void UpdateAvailableProjects()
        {
            // Clears both lists and refills them from the active user's Projects folder, with
            // loading shown during the scan.
            LoadingManager.Instance.SetLoadingStatus(true);

            availableComicProjects = new List<ComicData>();
            availableAvatarProjects = new List<AvatarData>();

            // No user or project directory, create them
            if (!Directory.Exists(UserManager.Instance.UsersPath))
            {
                // When the users, user or Projects folder is missing it is created and no scan
                // runs, because a new folder holds no projects; both lists stay empty.
                Directory.CreateDirectory(UserManager.Instance.UsersPath);
                Directory.CreateDirectory(UserManager.Instance.ActiveUserPath);
                Directory.CreateDirectory(Path.Combine(UserManager.Instance.ActiveUserPath, "Projects"));
            }
            else if (!Directory.Exists(UserManager.Instance.ActiveUserPath))
            {
                Directory.CreateDirectory(UserManager.Instance.ActiveUserPath);
                Directory.CreateDirectory(Path.Combine(UserManager.Instance.ActiveUserPath, "Projects"));
            }
            else if (!Directory.Exists(Path.Combine(UserManager.Instance.ActiveUserPath, "Projects")))
                Directory.CreateDirectory(Path.Combine(UserManager.Instance.ActiveUserPath, "Projects"));
            else
            {
                DirectoryInfo activeProjects = new DirectoryInfo(Path.Combine(UserManager.Instance.ActiveUserPath, "Projects"));
                DirectoryInfo[] directories = activeProjects.GetDirectories();

                if (directories.Length > 0)
                {
                    foreach (DirectoryInfo directoryInfo in directories)
                    {
                        // A folder with project.xml counts as a comic even if it also has
                        // avatarProject.xml; folders with neither file are ignored.
                        if (VerifyComicProject(directoryInfo.FullName))
                        {
                            ComicData newProject = new ComicData();
                            SerialisationManager.LoadProject(Path.Combine(directoryInfo.FullName, "project.xml"), out newProject);
                            availableComicProjects.Add(newProject);
                        }
                        else if (VerifyAvatarProject(directoryInfo.FullName))
                        {
                            AvatarData newAvatar = new AvatarData();
                            SerialisationManager.LoadAvatarData(Path.Combine(directoryInfo.FullName, "avatarProject.xml"), out newAvatar);
                            availableAvatarProjects.Add(newAvatar);
                        }
                    }

                    // Ordered by descending lastSaved, compared as the stored strings.
                    availableComicProjects = availableComicProjects.OrderByDescending(x => x.lastSaved).ToList();
                    availableAvatarProjects = availableAvatarProjects.OrderByDescending(x => x.lastSaved).ToList();
                }
            }

            // Listeners run only after both lists are final.
            if (OnProjectsAvailableUpdated != null)
                OnProjectsAvailableUpdated.Invoke();

            // alert manager: update list of project available
            // used by share button
            OnOpenProject?.Invoke();

            LoadingManager.Instance.SetLoadingStatus(false);
        }

        /// <summary>
        /// Deletion runs as a coroutine; when the folder does not exist, the callback runs at once
        /// and no rescan happens.
        /// </summary>
        public void DeleteProject(string id, Action callback = null)
        {
            string path = Path.Combine(UserManager.Instance.ActiveUserPath, "Projects", id);
            if (Directory.Exists(path))
            {
                StartCoroutine(Delete(path, callback));
            }
            else if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// The first call only marks the manager initialised; later calls first close any open
        /// project, which saves it. Either way the projects of the now active user are reloaded.
        /// </summary>
        public void ChangeUser(UserData user)
        {
            if (!isInitialised)
            {
                isInitialised = true;
            }
            else
            {
                // If you change user, close current project
                if (isComicProjectSelected)
                    CloseActiveProject();
            }

            UpdateAvailableProjects();
        }

        
        public void FocusProject(ProjectItem it)
        {
            if (focusedProject != null)
                focusedProject.DeSelect();

            focusedProject = it;
            focusedProject.Select();            
        }

        /// <summary>
        /// Deselects but keeps the reference, so the next FocusProject calls DeSelect on it again.
        /// </summary>
        public void UnFocusProject()
        {
            if (focusedProject != null)
                focusedProject.DeSelect();
        }
        /* Coroutines */
        IEnumerator ClearFolder(string path)
        {
            // Deletes the folder's contents but not the folder itself: files go one per 0.02 s
            // wait, so 50 files take at least 1 s, then each subfolder is emptied recursively and
            // removed.
            DirectoryInfo dir = new DirectoryInfo(path);
            foreach (FileInfo f in dir.GetFiles())
            {
                f.Delete();
                yield return new WaitForSeconds(.02f);
            }

            foreach (DirectoryInfo di in dir.GetDirectories())
            {
                yield return StartCoroutine(ClearFolder(di.FullName));
                // Removed only after the recursive clear has finished, because
                // DirectoryInfo.Delete without recursion needs an empty folder.
                di.Delete();
            }
        }

        IEnumerator Delete(string path, Action callback)
        {
            // The emptied project folder remains, but with neither project.xml nor
            // avatarProject.xml the rescan ignores it; a success toast and the callback follow.
            yield return StartCoroutine(ClearFolder(path));
            UpdateAvailableProjects();

            ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_project_deletion_success"), ToastManager.ToastStyle.Classic);

            callback?.Invoke();
        }
    }
}
