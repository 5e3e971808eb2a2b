/*
 * Runs a single full-screen loading overlay. SetLoadingStatus starts a coroutine that fades the
 * overlay in or out along an animation curve, then switches its input blocking and can run a task
 * after a short random delay. A later call with the opposite status stops an earlier fade that is
 * still running. Other methods set the message, a localized message key and a progress bar with
 * its percentage text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace PELVOTIX.Utilities
{
    
    public class LoadingManager : MonoBehaviour
    {
        [SerializeField] float fadeDuration = .4f;
        [SerializeField] AnimationCurve curve;
        [SerializeField] Text
            messageDisplay,
            statusDisplay;
        [SerializeField] Slider LoadingBar;
        [SerializeField] CanvasGroup statusGroup;
        public static LoadingManager Instance;
        CanvasGroup canvasGroup;
        bool isLoading;

        public bool IsLoading
        {
            get
            {
                return this.isLoading;
            }
        }

        void Awake()
        {
            if (Instance != null)
            {
                // The whole duplicate GameObject is destroyed, not only this component.
                DestroyImmediate(this.gameObject);
                return;
            }

            Instance = this;
            canvasGroup = GetComponent<CanvasGroup>();
        }

        public void SetLoadingStatus(bool b,Action work=null)
        {
            StartCoroutine(Loading(b,work));
        }

        public void SetLoadingMessage(string message = "Chargement en cours, ne pas éteindre.")
        {
            messageDisplay.text = message;
        }

        public void SetLoadingLocalizedMessage(string key)
        {
            // Needs a LocalizedText component on this object or one of its children.
            GetComponentInChildren<LocalizedText>().SetKey(key);
        }

        public void SetLoadingProgress(float progress)
        {
            statusGroup.alpha = 1;
            // Out-of-range input is clamped, so 1.3 shows 100% and -0.2 shows 0%.
            progress = Mathf.Clamp01(progress);
            LoadingBar.value = progress;
            // The percentage is truncated: 0.456 gives 45%.
            statusDisplay.text = ((Int32)(progress*100)).ToString()+"%";
        }

        IEnumerator Loading(bool loading,Action work =null)
        {
            statusGroup.alpha = 0;
            // Setting the flag at once lets an older fade see the change on its next frame and
            // stop.
            isLoading = loading;
            bool switcher = this.IsLoading;
            if(!this.IsLoading)
            {
                GetComponentInChildren<LocalizedText>().ResetKey();
            }
            float initialAlpha = canvasGroup.alpha;
            float t = 0;
            while (t < fadeDuration)
            {
                // A later call with the opposite status ends this fade; its input state is not
                // updated and its work is never run.
                if(switcher != IsLoading)
                {
                    GetComponentInChildren<LocalizedText>().ResetKey();
                    yield break;
                }
                // The fade starts from the current alpha, so an interrupted fade continues from
                // where it stopped.
                canvasGroup.alpha = Mathf.Lerp(initialAlpha,loading?1:0,curve.Evaluate(t / fadeDuration));
                t += Time.deltaTime;
                yield return null;
            }

            // Snaps to the exact target, since the loop ends before t reaches fadeDuration.
            canvasGroup.alpha = loading?1:0;
            canvasGroup.blocksRaycasts = loading;
            canvasGroup.interactable = loading;

            if(work!=null)
            {
                // The task runs after a random wait of 0.3 to 0.8 seconds.
                yield return new WaitForSeconds(Random.Range(.3f,.8f));
                work();
            }
            yield return null;
        }
    }
}
