/*
 * Base class for panels that appear only for listed states, done by setting alpha, interactivity
 * and raycast blocking on their required CanvasGroup. Subclasses choose which event to follow in
 * Subscribe.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PELVOTIX.Navigation
{
    [RequireComponent(typeof(CanvasGroup))]
    public abstract class StateElement<T> : MonoBehaviour
    {
        /// <summary>
        /// An empty list keeps the element hidden for every state.
        /// </summary>
        [SerializeField] private List<T> mask;

        private CanvasGroup c;

        public abstract void Subscribe();

        public abstract void UnSubscribe();

        public virtual void Start()
        {
            // The CanvasGroup must be cached before Subscribe, since subclasses apply the current
            // state inside it.
            c = GetComponent<CanvasGroup>();
            Subscribe();
        }

        private void OnDestroy()
        {
            UnSubscribe();
        }

        protected virtual void HandleStepChanged(T newStep)
        {
            if (mask.Contains(newStep))
            {
                c.alpha = 1;
                c.interactable = true;
                c.blocksRaycasts = true;
            }
            else
            {
                c.alpha = 0;
                c.interactable = false;
                c.blocksRaycasts = false;
            }
        }

        protected bool ShouldDisplay(T newStep)
        {
            return mask.Contains(newStep);
        }
    }
}
