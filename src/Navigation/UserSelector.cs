/*
 * Drives the user-selection screens through UserSelectionStep. Start opens Selection when
 * UserManager lists users and FirstCreation otherwise. The Enter and Exit methods move between
 * steps, and each real change goes out through OnUserStepChanged. SelectUser routes a picked user
 * by step: Edition and EditionInApp raise OnUserSelected for the editor, and other steps make the
 * user active in UserManager and leave after a short delay.
 */
using PELVOTIX.Serialization;
using UnityEngine;

namespace PELVOTIX.Navigation
{
    public class UserSelector : MonoBehaviour
    {

        public delegate void UserSelected(UserData selectedUser);
        public delegate void UserStepChanged<T>(T newStep);

       


        
        #region Accessors
        private static UserSelector _instance;
        public static UserSelector Instance {get => _instance;
                                                private set => _instance = value;}
        
        #endregion
        public static event UserStepChanged<UserSelectionStep> OnUserStepChanged;
        public static event UserSelected OnUserSelected;
        
        
        
        public enum UserSelectionStep
        {
            Out, FirstCreation, Creation, Edition, EditionSingle,EditionInApp, Selection
        }
        
        #region Internals

        /// <summary>
        /// Starts as Out, the enum's first value, so changing to Out before any other step raises
        /// nothing.
        /// </summary>
        private UserSelectionStep currentStep;
        
        #endregion
        
        public  UserSelectionStep GetCurrentStep() {return currentStep;}

        void Awake()
        {
            // A duplicate removes only its own component, so Instance keeps the first selector.
            if(_instance == null)
                _instance = this;
            else
                DestroyImmediate(this);
                
        }

        // Start is called before the first frame update
        void Start()
        {
            // Reads the list that UserManager fills in its Awake, which runs before any Start for
            // objects loaded together.
            if(UserManager.Instance.availableUsers.Count > 0)
            {
                ChangeStep(UserSelectionStep.Selection);
            }
            else
            {
                ChangeStep(UserSelectionStep.FirstCreation);
            }
        }

        

        public void SelectUser(UserData ActiveUser)
        {
            if(currentStep == UserSelectionStep.Edition)
            {
                // The step changes to EditionSingle before OnUserSelected, so step listeners react
                // before the editor is filled.
                EnterEditionSingle();
                OnUserSelected?.Invoke(ActiveUser);
            }
            else if(currentStep == UserSelectionStep.EditionInApp)
            {
                OnUserSelected?.Invoke(ActiveUser);
            }
            else
            {
                UserManager.Instance.SelectUser(ActiveUser);
                // Invoke finds the method by its name string and calls it 0.3 seconds later, so
                // the name must match ExitUserSelection exactly.
                Invoke("ExitUserSelection", 0.3f);
            }
        }

        public void EnterCreationMode()
        {
            ChangeStep(UserSelectionStep.Creation);
           
        }

        public void EnterSelectionMode()
        {
            // Falls back to FirstCreation when no users remain, for example after the last one is
            // deleted.
            if(UserManager.Instance.availableUsers.Count > 0)
            {
                ChangeStep(UserSelectionStep.Selection);
            }
            else
            {
                ChangeStep(UserSelectionStep.FirstCreation);
            }
        }

        public void EnterEditionMode()
        {
            ChangeStep(UserSelectionStep.Edition);
        }
        public void EnterEditionSingle()
        {
            ChangeStep(UserSelectionStep.EditionSingle);
        }


        public void EnterEditionInApp()
        {
            ChangeStep(UserSelectionStep.EditionInApp);
        }
        public void ExitUserSelection()
        {
            ChangeStep(UserSelectionStep.Out);
        }

        /// <summary>
        /// Repeated steps raise nothing. Listeners run before currentStep is updated, so
        /// GetCurrentStep still returns the old step inside a handler. Nothing is raised when the event
        /// has no subscriber.
        /// </summary>
        public void ChangeStep(UserSelectionStep newStep)
        {
            if(currentStep != newStep)
            {
                OnUserStepChanged?.Invoke(newStep);
                currentStep = newStep;
            }
        }
    }
}
