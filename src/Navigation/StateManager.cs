using System.IO;
using UnityEngine;

namespace PELVOTIX.Navigation
{
    /// <summary>
    /// Singleton owning three states: the nav bar tab, the current project's step flow and the
    /// separate project creation flow, each raising its own static event.
    /// </summary>
    public class StateManager : MonoBehaviour
    {
        public delegate void StateChanged<T>(T newState);
        /// <summary>
        /// Static events outlive any instance, so listeners must unsubscribe themselves.
        /// </summary>
        public static event StateChanged<ProjectCreationStep> OnStepChanged;

        public static event StateChanged<ProjectCreationStep> OnCreationStepChanged;

        public static event StateChanged<NavBarTabState> OnTabChanged;

        public UserFlow CurrentProjectFlow { get => currentProjectFlow; }

        [SerializeField] private UserFlow creation;

        [SerializeField] private UserFlow currentProjectFlow;

        [SerializeField] private NavBarTabState tabState;
        [SerializeField] private ProjectCreationStep currentStep;
        [SerializeField] private ProjectCreationStep currentCreationStep;

        /// <summary>
        /// First StateManager wins; duplicates destroy themselves in Awake.
        /// </summary>
        public static StateManager Instance;

        public enum NavBarTabState
        {
            OPEN_PROJECT,
            CREATE_PROJECT,
            ACTIVE_PROJECT
        }

        public enum ProjectCreationStep
        {
            NEW_PROJECT,
            TYPE_OF_PROJECT,
            SHORT_FORMAT,
            GUIDANCE,
            CHARACTERS_CREATION,
            SCRIPTING,
            COMPOSING,
            NEW_CHARACTER,
            LONG_FORMAT,
            VALIDATION,
            EDITION_PROJECT,
            EDITION_PAGE,
            FREE_MODE_SETTINGS,
            ANY_FORMAT
        }

        public void Awake()
        {
            if (Instance != null)
            {
                // DestroyImmediate removes the duplicate before its other callbacks run.
                DestroyImmediate(gameObject);
            }
            else
            {
                Instance = this;
                // The creation flow asset starts at index NEW_PROJECT's numeric value (0), not by
                // looking the step up in the list.
                creation.Init((int) ProjectCreationStep.NEW_PROJECT);
            }
        }

        private void DisplayStep(ProjectCreationStep step)
        {
            currentStep = step;
            // Fires on every call, including when the step is the same as before.
            if (OnStepChanged != null) OnStepChanged(step);
        }

        private void DisplayCreationStep(ProjectCreationStep step)
        {
            currentCreationStep = step;
            if (OnCreationStepChanged != null) OnCreationStepChanged(step);
        }

        #region ProjectNavigation

        /// <summary>
        /// Display the next screen of the current project editing workflow and save the active project
        /// </summary>
        public void NextStep()
        {
            DisplayStep(currentProjectFlow.Next());
            // Saves after the listeners have reacted; needs an active project, as
            // ActiveProjectPath is read unconditionally.
            Serialization.SerialisationManager.Save(Path.Combine(ProjectManager.Instance.ActiveProjectPath, "project.xml"), ProjectManager.Instance.activeComicProject);
        }

        /// <summary>
        /// Display the previous screen of the current project editing workflow and save the active project
        /// </summary>
        public void PreviousStep()
        {
            DisplayStep(currentProjectFlow.Previous());
            Serialization.SerialisationManager.Save(Path.Combine(ProjectManager.Instance.ActiveProjectPath, "project.xml"), ProjectManager.Instance.activeComicProject);
        }

        /// <summary>
        /// Get the current editing workflow screen, mostly used after hydrating a project to load the
        /// last step the user was working on before passing to an other projects or closing the software
        /// </summary>
        /// <returns>
        /// The current screen of the current editing workflow
        /// </returns>
        public ProjectCreationStep GetCurrentStep()
        {
            if (currentProjectFlow != null)
            {
                return currentProjectFlow.GetCurrentStep();
            }
            // Without a flow, screens checking the project step behave as if on
            // CHARACTERS_CREATION.
            return ProjectCreationStep.CHARACTERS_CREATION;
        }

        /// <summary>
        /// Change the current editing workflow for a new one (Used when switching between the comic editing
        /// and the visual editor inside a comic edition)
        /// </summary>
        /// <param name="newFlow">
        /// The UserFlow ScriptableObject that corresponds to the new editing workflow 
        /// </param>
        public void ChangeUserFlow(UserFlow newFlow)
        {
            currentProjectFlow = newFlow;
            // Always restarts the new flow at its first step.
            currentProjectFlow.Init(0);
            DisplayStep(GetCurrentStep());
        }

        /// <summary>
        /// Get a reference to the current editing workflow
        /// </summary>
        /// <returns>
        /// A reference to the current editing workflow
        /// </returns>
        public UserFlow GetUserFlow()
        {
            return currentProjectFlow;
        }

        /// <summary>
        /// Force the workflow display to a specific screen (Used when switching between a comic edition
        /// and the visual editor inside of a comic project edition)
        /// </summary>
        /// <param name="step">The ProjectCreationStep of the target screen</param>
        /// <param name="flow">
        /// The UserFlow ScriptableObject if your target screen isn't part of the current editing workflow.
        /// Let this parameter as null if the target screen is part of the current workflow
        /// </param>
        public void GoToStep(ProjectCreationStep step, UserFlow flow = null)
        {
            // Passing a flow replaces the current one without resetting its index.
            if (flow != null) currentProjectFlow = flow;
            if (currentProjectFlow != null)
            {
                currentProjectFlow.GoTo(step);
                // For a step outside the flow, GetCurrentStep returns that step while the index
                // stays where it was, so Previous goes back to it.
                DisplayStep(currentProjectFlow.GetCurrentStep());
            }
            else
            {
                Debug.Log("Current flow null, you are probably already on home page.");
            }
        }
        #endregion

        #region CreationFlow

        /// <summary>
        /// Display the next project creation screen and switch to the project creation tab
        /// </summary>
        public void NextCreationStep()
        {
            DisplayCreationStep(creation.Next());
            // Advancing creation also switches to the create-project tab; going back does not.
            DisplayTab(NavBarTabState.CREATE_PROJECT);
        }

        /// <summary>
        /// Display the previous comic project creation screen
        /// </summary>
        public void PreviousCreationStep()
        {
            DisplayCreationStep(creation.Previous());
        }

        /// <summary>
        /// Get the current comic project creation screen, mostly used after hydrating a project to load the
        /// last step the user was working on before passing to an other projects or closing the software
        /// </summary>
        /// <returns>
        /// The current screen of the current project creation process
        /// </returns>
        public ProjectCreationStep GetCurrentCreationStep()
        {
            return creation.GetCurrentStep();
        }

        /// <summary>
        /// Restart the creation flow of the project creation process, to ensure the user
        /// isn't continuing a partial project creation process already interrupted
        /// </summary>
        public void ResetCreationFlow()
        {
            creation.Init((int) ProjectCreationStep.NEW_PROJECT);
            DisplayCreationStep(creation.GetCurrentStep());
        }
        #endregion

        #region TabsNavigation

        /// <summary>
        /// Allow the user to switch between importants modals and windows of the BD-NF application.
        /// For general software navigation only (waffle, composition, project edition...),
        /// the ProjectCreationStep enum should me used instead
        /// </summary>
        /// <param name="state">The NavBarTabState of the target Tab</param>
        public void DisplayTab(NavBarTabState state)
        {
            // Nothing changes when no listener is subscribed, even the stored tab, and
            // re-selecting the current tab raises no event.
            if (OnTabChanged != null && state != tabState)
            {
                tabState = state;
                OnTabChanged(state);
            }
        }

        /// <summary>
        /// Get the current tab to display, mostly used after hydrating a project to load the last tab the user
        /// was working on before passing to an other projects or closing the software
        /// </summary>
        /// <returns>
        /// The NavBarTabState of the current displayed tab
        /// </returns>
        public NavBarTabState GetCurrentTab()
        {
            return tabState;
        }

        /// <summary>
        /// Force the tab display to the active project tab, Used when the user clicks the comic editor button
        /// in the footer or to restore the last tab before switching between comic editor and visual editor
        /// </summary>
        public void OpenActiveProjectTab()
        {
            DisplayTab(NavBarTabState.ACTIVE_PROJECT);
        }
        #endregion
    }
}
