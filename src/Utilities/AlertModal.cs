/*
 * Shows a dialog in one of two layouts: an info alert with a single button, or a check alert with
 * continue and cancel buttons. Each Init fills the texts it is given, stores the callbacks and
 * registers two input actions: Abort closes the modal and Confirm runs the callback and then
 * closes it. It then switches the two CanvasGroups so that only the chosen layout is visible and
 * takes clicks. The same callbacks are also reached from the buttons through OnClick and Cancel.
 * OnDestroy removes both input subscriptions.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using static PELVOTIX.InputManager;
using static PELVOTIX.Utilities.ModalManager;

namespace PELVOTIX.Utilities
{
    public class AlertModal : MonoBehaviour
    {
        [SerializeField] Text title, description, okButton, continueButton, cancelButton;
        [SerializeField] CanvasGroup infoAlert, checkAlert;
        Action callback, cancel;

        /// <summary>
        /// Single-button layout. The cancel callback is not touched here, so it keeps any earlier
        /// value.
        /// </summary>
        public void Init(string newTitle, string newDescription, string buttonLabel, Action newCallback)
        {
            title.text = newTitle;
            description.text = newDescription;
            callback = newCallback;
            okButton.text = buttonLabel;
            // Abort only closes the modal; the cancel callback is not run on this path.
            Subscribe( () => {
                DissMissModal();
            },InputAction.Abort);
            Subscribe( () => {
                // Unlike OnClick, this path calls the callback without a null check, so a callback
                // must be given whenever Confirm can fire.
                callback();
                DissMissModal();
            },InputAction.Confirm);

            infoAlert.alpha = 1;
            infoAlert.blocksRaycasts = true;
            infoAlert.interactable = true;
            checkAlert.alpha = 0;
            checkAlert.blocksRaycasts = false;
            checkAlert.interactable = false;

        }
        /// <summary>
        /// Check layout that changes no texts, so the labels already on the prefab are shown.
        /// </summary>
        public void Init(Action newCallback,Action newCancel)
        {
            callback = newCallback;
            cancel = newCancel;
            Subscribe( () => {
                DissMissModal();
            },InputAction.Abort);
            Subscribe( () => {
                callback();
                DissMissModal();
            },InputAction.Confirm);

            checkAlert.alpha = 1;
            checkAlert.blocksRaycasts = true;
            checkAlert.interactable = true;
            infoAlert.alpha = 0;
            infoAlert.blocksRaycasts = false;
            infoAlert.interactable = false;
        }
        /// <summary>
        /// Check layout with its own title, description and both button labels.
        /// </summary>
        public void Init(string newTitle, string newDescription, string buttonLabel,string cancelLabel, Action newCallback,Action newCancel)
        {
            title.text = newTitle;
            description.text = newDescription;
            callback = newCallback;
            cancel = newCancel;
            continueButton.text = buttonLabel;
            cancelButton.text = cancelLabel;
            Subscribe( () => {
                DissMissModal();
            },InputAction.Abort);
            Subscribe( () => {
                callback();
                DissMissModal();
            },InputAction.Confirm);

            checkAlert.alpha = 1;
            checkAlert.blocksRaycasts = true;
            checkAlert.interactable = true;
            infoAlert.alpha = 0;
            infoAlert.blocksRaycasts = false;
            infoAlert.interactable = false;
        }

        public void OnClick() 
        {
            // The null-conditional call lets the button close the modal even when no callback was
            // given.
            callback?.Invoke();
            DissMissModal();
        }

        public void Cancel()
        {
            // The only path that runs the cancel callback.
            cancel?.Invoke();
            DissMissModal();
        }

        public void OnDestroy()
        {
            UnSubscribe(InputAction.Abort);
            UnSubscribe(InputAction.Confirm);
        }
    }   
}
