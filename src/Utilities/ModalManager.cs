/*
 * Creates dialog content from prefabs and shows it inside a few reusable modal containers, and
 * tracks the opened containers in a list so that dismissing always acts on the most recent one.
 * The static helpers (Alert, Question, ExportProject, ImportProject, Inform) follow the same path:
 * instantiate a prefab under the singleton's transform, call its Init, then pass its GameObject to
 * ShowModal. SlideModal, SlideFullScreenModal and PreLoadedModal do the same with their own
 * containers. Each container is instantiated on first use and then reused. Every static member
 * goes through instance, so Awake must have run before any call.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace PELVOTIX.Utilities {
    public class ModalManager : MonoBehaviour {
        [SerializeField] private Modal modalPrefab;
        [SerializeField] private SideModal sideModalPrefab;
        [SerializeField] private SideModal fullScreenPrefab;
        [SerializeField] private AlertModal alertPrefab;
        [SerializeField] private QuestionModal questionModal;
        [SerializeField] private ExportProjectModal exportProjectModal;
        [SerializeField] private ImportProjectModal importProjectModal;
        [SerializeField] private AlertModal informPrefab;

        /// <summary>
        /// Containers in the order they were opened. ShowModal adds the same shared container on
        /// every call, so an entry can appear several times; DissMissModal removes from the end.
        /// </summary>
        List<Modal> currentModal;
        public static ModalManager instance;
        private Modal modal;
        private Modal sideModal;
        private Modal fullScreenModal;
        private Modal preLoadModal;
        private Action ndCallback;
        public delegate void ModalEvent();
        public static ModalEvent showModal;
        public static ModalEvent showPreloadModal;
        public static ModalEvent dissmissModal;

        private void Awake() {
            // A second manager removes only its own component; the first one registered keeps
            // serving every static call.
            if (instance != null) {
                Destroy(this);
            } else {
                instance = this;
            }
            currentModal = new List<Modal>();
        }

        /// <summary>
        /// Display an alert modal
        /// </summary>
        /// <param name="title">Title of the modal</param>
        /// <param name="desc">Description/Body of the modal</param>
        /// <param name="buttonLabel">Label of the oonfirmation button</param>
        public static void Alert(Action callback = null, string title = "Action indisponible", string desc = "Cette action n'est pas disponible pour le moment, veuillez réessayer plus tard.", string buttonLabel = "J'AI COMPRIS") {
            // A call such as Alert(cb, "Titre") can only match this overload, because a string
            // cannot be passed where the other overload expects its cancel Action.
            AlertModal alertModal = Instantiate(instance.alertPrefab, instance.transform);
            alertModal.Init(title, desc, buttonLabel, callback);
            ShowModal(alertModal.gameObject);
        }

        public static void Question(string title = "Text", string desc = "Description.", string choice1 = "Btn1", string choice2 = "Btn2", Action callBackBtn1 = null, Action callBackBtn2 = null,
            bool choice1IsInteractable = true, bool choice2IsInteractable = true) {
            // The local variable shadows the serialized prefab field of the same name, so the
            // prefab is read through instance.
            QuestionModal questionModal = Instantiate(instance.questionModal, instance.transform);
            questionModal.Init(title, desc, choice1, choice2, callBackBtn1, callBackBtn2, choice1IsInteractable, choice2IsInteractable);
            ShowModal(questionModal.gameObject);
        }
        public static void ExportProject(string code = "Code") {
            ExportProjectModal projectModal = Instantiate(instance.exportProjectModal, instance.transform);
            projectModal.Init(code);
            ShowModal(projectModal.gameObject);
        }
        public static void ImportProject(string messageError = "") {
            ImportProjectModal importProjectModal = Instantiate(instance.importProjectModal, instance.transform);
            importProjectModal.Init(messageError);
            ShowModal(importProjectModal.gameObject);
        }
        /// <summary>
        /// Display an alert modal
        /// </summary>
        /// <param name="callback">Action to perform after user confirmation</param>
        /// <param name="cancel">Fallback action</param>
        /// <param name="title">Title of the modal</param>
        /// <param name="desc">Description/Body of the modal</param>
        /// <param name="buttonLabel">Label of the oonfirmation button</param>
        /// <param name="cancelLabel">Label of the cancel button</param>
        public static void Alert(Action callback = null, Action cancel = null, string title = "Êtes vous sûr ?", string desc = "Cette action ne sera pas réversible.", string buttonLabel = "JE SUIS SÛR", string cancelLabel = "ANNULER") {
            // Passing a second Action selects this two-button overload, which also takes a cancel
            // label.
            AlertModal alertModal = Instantiate(instance.alertPrefab, instance.transform);
            alertModal.Init(title, desc, buttonLabel, cancelLabel, callback, cancel);
            ShowModal(alertModal.gameObject);
        }

        /// <summary>
        /// Display an inform modal
        /// </summary>
        /// <param name="callback">Action to perform after user confirmation</param>
        /// <param name="cancel">Fallback action</param>
        public static void Inform(Action callback = null, Action cancel = null) {
            // Uses informPrefab with the callback-only Init, so no texts are set here.
            AlertModal alertModal = Instantiate(instance.informPrefab, instance.transform);
            alertModal.Init(callback, cancel);
            ShowModal(alertModal.gameObject);
        }

        /// <summary>
        /// The shared container is created once. Each call replaces its EndCallBack with fun (null
        /// clears it), swaps in the new content, moves the container to the front, records it and
        /// raises showModal.
        /// </summary>
        public static void ShowModal(GameObject content, Action fun = null) {
            if (instance.modal == null) {
                instance.modal = Instantiate(instance.modalPrefab, instance.transform);
            }
            instance.modal.EndCallBack = fun;
            instance.modal.ChangeContent(content, false);
            // In a UI hierarchy later siblings draw on top, so the container covers every other
            // child of the manager, including the slide containers, which are never reordered.
            instance.modal.transform.SetAsLastSibling();
            instance.currentModal.Add(instance.modal);
            showModal?.Invoke();
        }

        /// <summary>
        /// Uses the side container, passes false to ChangeContent like ShowModal, but neither
        /// reorders it nor raises an event.
        /// </summary>
        public static void SlideModal(GameObject content, Action fun = null) {
            if (instance.sideModal == null) {
                instance.sideModal = Instantiate(instance.sideModalPrefab, instance.transform);
            }
            instance.sideModal.EndCallBack = fun;
            instance.sideModal.ChangeContent(content, false);
            instance.currentModal.Add(instance.sideModal);
        }

        public static void SlideFullScreenModal(GameObject content, Action fun = null) {
            if (instance.fullScreenModal == null) {
                instance.fullScreenModal = Instantiate(instance.fullScreenPrefab, instance.transform);
            }
            instance.fullScreenModal.EndCallBack = fun;
            // Passes true to ChangeContent where SlideModal passes false.
            instance.fullScreenModal.ChangeContent(content, true);
            instance.currentModal.Add(instance.fullScreenModal);
        }

        /// <summary>
        /// Has its own container built from modalPrefab, separate from the ShowModal one, so both
        /// can be open at once. It raises showPreloadModal instead of showModal.
        /// </summary>
        public static void PreLoadedModal(GameObject content, Action fun = null) {
            if (instance.preLoadModal == null) {
                instance.preLoadModal = Instantiate(instance.modalPrefab, instance.transform);
            }
            instance.preLoadModal.EndCallBack = fun;
            instance.preLoadModal.ChangeContent(content, true);
            instance.currentModal.Add(instance.preLoadModal);
            showPreloadModal?.Invoke();
        }
        public static void DissMissModal() {
            // Acts only when the newest entry's GameObject is active; otherwise nothing is closed
            // and the entry stays in the list. For example, after two ShowModal calls the list
            // holds the same container twice, and the first dismissal removes only one entry.
            if (instance.currentModal != null && instance.currentModal.Count > 0 && instance.currentModal[instance.currentModal.Count - 1].gameObject.activeSelf) {
                instance.currentModal[instance.currentModal.Count - 1].OnModalClose();
                instance.currentModal.RemoveAt(instance.currentModal.Count - 1);
            }
        }
        public static bool IsModalConcerned(Modal modal) {
            // Compares with the oldest entry, not the newest. On an empty list the List indexer
            // throws ArgumentOutOfRangeException.
            return modal == instance.currentModal[0];
        }
    }
}
