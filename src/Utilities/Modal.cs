/*
 * Shows content in a wrapper that slides up from below the screen to open and slides back down to
 * close. Awake stores the wrapper's resting position and moves it down by 1200 units on mobile or
 * 600 elsewhere. ChangeContent reparents the given object into the wrapper and starts the opening
 * slide. Closing raises ModalManager's dismiss event at once; when the slide ends it runs
 * EndCallBack, destroys the content unless it is kept alive, and deactivates the modal. Each new
 * slide stops the previous one, so quick open and close calls never fight over the wrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PELVOTIX.Utilities
{
    /*
        Modal class
    */
    public class Modal : MonoBehaviour
    {
        [SerializeField] AnimationCurve curve;
        [SerializeField, Range(0f,1f)] float animationDuration = .35f;
        [SerializeField] protected GameObject wrapper;
        protected GameObject content;
        /// <summary>
        /// Flipped by every new slide so an older, still running slide sees the change and stops.
        /// </summary>
        protected bool coroutineSwitcher;
        
        protected Vector3 wrapperPosition;
        protected Vector3 wrapperOffset;
        /// <summary>
        /// Set per content: when true the content is not destroyed on close or when replaced.
        /// </summary>
        protected bool keepAlive;
        protected Action callback;

        public Action EndCallBack 
        { 
            get{ return this.callback; } 
            set{ this.callback = value;} 
        }
        /* Event Func */
        public void Awake()
        {
            wrapperPosition = wrapper.transform.localPosition;
            wrapperOffset = Vector3.down*(GameManager.IsMobileVersion?1200:600);
            wrapper.transform.localPosition = wrapperPosition+wrapperOffset;
        }

        /* Injection */
        public void ChangeContent(GameObject data,bool keepAlive = false)
        {
            gameObject.SetActive(true);
            // The old value of keepAlive applies to the previous content before it is replaced for
            // the new one below.
            if(this.content != null && !this.keepAlive)
            {
                Destroy(content);
            }
            this.keepAlive = keepAlive;
            wrapper.SetActive(true);
            content = data;
            // Passing false keeps the content's local layout rather than its world position.
            content.transform.SetParent(wrapper.transform,false);
            content.transform.localPosition = Vector3.zero;
            OnModalOpen();
        }

        
        public void OnPointerClick(PointerEventData eventData)
        {
            this.OnModalClose();
        }

        /* Public */
        public virtual void OnModalOpen()
        {
            StartCoroutine(Scale(wrapperPosition));
        }

        public virtual void OnModalClose()
        {
            // The dismiss event fires at the start of the closing slide, before EndCallBack and
            // before the content is destroyed.
            StartCoroutine(Scale(wrapperPosition+wrapperOffset));
            ModalManager.dissmissModal?.Invoke();
        }
        /* Private */
        IEnumerator Scale(Vector3 targetPosition)
        {
            coroutineSwitcher = !coroutineSwitcher;
            bool switcher = coroutineSwitcher;

            float t = 0;
            // Closing runs at half the duration: with 0.35 seconds, opening takes 0.35 s and
            // closing about 0.175 s.
            float animationFactor = targetPosition == wrapperPosition?1:.5f;

            if(targetPosition == wrapperPosition)
            {
                // Empty handlers are registered for MoveRight and MoveLeft while the modal is open
                // and removed when it closes.
                InputManager.Subscribe(()=>{},InputManager.InputAction.MoveRight);
                InputManager.Subscribe(()=>{},InputManager.InputAction.MoveLeft);
            }
            else
            {
                InputManager.UnSubscribe(InputManager.InputAction.MoveRight);
                InputManager.UnSubscribe(InputManager.InputAction.MoveLeft);
            }

            Vector3 initialPosition = wrapper.transform.localPosition;
            while (t < animationDuration*animationFactor)
            {
                if(switcher != coroutineSwitcher)
                {
                    yield break;
                }
                wrapper.transform.localPosition = Vector3.Lerp(initialPosition,targetPosition,curve.Evaluate(t / (animationDuration*animationFactor)));
                t += Time.deltaTime;
                yield return null;
            }


            if(targetPosition != wrapperPosition)
            {
                // Runs only at the end of a closing slide that was not stopped by a later one.
                EndCallBack?.Invoke();
                if(!keepAlive)
                {
                    Destroy(this.content);
                    this.gameObject.SetActive(false);
                    
                }
                else
                {
                    this.gameObject.SetActive(false);
                }
            }

            // Puts the wrapper exactly on the target, which after closing is the hidden position
            // used by the next opening.
            wrapper.transform.localPosition = targetPosition;
        }
    }
}
