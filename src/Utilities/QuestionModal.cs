/*
 * A two-button dialog. Init fills the texts, stores both callbacks and subscribes handlers for the
 * Abort and Confirm inputs. The buttons call callBack1 and callBack2, and OnDestroy drops the
 * input subscriptions again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Utilities {
    public class QuestionModal : MonoBehaviour {
        [SerializeField] private Text title;
        [SerializeField] private Text description;
        [SerializeField] private Text textBtn1;
        [SerializeField] private Text textBtn2;
        [SerializeField] private Button Button1;
        [SerializeField] private Button Button2;

        private Action callbackBtn1;
        private Action callbackBtn2;

        public void Init(string newTitle, string newDescription, string choice1, string choice2, Action newCallback, Action newCancel,
            bool choice1IsInteractable = true, bool choice2IsInteractable = true) {
            title.text = newTitle;
            description.text = newDescription;
            // Only an exact empty string hides the description; null leaves it shown. Nothing here
            // shows it again.
            if (newDescription == "") {
                description.gameObject.SetActive(false);
            }
            Button1.interactable = choice1IsInteractable;
            Button2.interactable = choice2IsInteractable;

            callbackBtn1 = newCallback;
            callbackBtn2 = newCancel;
            textBtn1.text = choice1;
            textBtn2.text = choice2;

            // Abort dismisses without running either callback.
            InputManager.Subscribe(() => {
                ModalManager.DissMissModal();
            }, InputManager.InputAction.Abort);

            // Confirm runs the first callback before dismissing, the opposite order to callBack1.
            InputManager.Subscribe(() => {
                callbackBtn1?.Invoke();
                ModalManager.DissMissModal();
            }, InputManager.InputAction.Confirm);
        }

        public void callBack1() {
            // Dismisses the top modal first, so a modal opened by the callback is added after this
            // one has been removed.
            ModalManager.DissMissModal();
            callbackBtn1?.Invoke();
        }
        public void callBack2() {
            ModalManager.DissMissModal();
            callbackBtn2?.Invoke();
        }

        /// <summary>
        /// Removes the Abort and Confirm subscriptions by action when the dialog object is
        /// destroyed.
        /// </summary>
        public void OnDestroy()
        {
            InputManager.UnSubscribe(InputManager.InputAction.Abort);
            InputManager.UnSubscribe(InputManager.InputAction.Confirm);
        }
    }
}
