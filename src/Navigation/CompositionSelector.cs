/*
 * Shows one of three composition layouts to match the active comic project's format: the scroll
 * group for INFINITE_SCROLLER, the standard group for WAFFLE and the short group for any other
 * format. Start hides all three and wires SelectMode to two triggers: a format being picked, and
 * the creation step becoming COMPOSING. Each choice sets alpha, raycast blocking and interactivity
 * together for every group, so hidden groups ignore input.
 */
using PELVOTIX.Serialization;
using UnityEngine;
using PELVOTIX.Utilities;

namespace PELVOTIX.Navigation
{
    public class CompositionSelector : MonoBehaviour
    {
        [SerializeField]
        CanvasGroup ScrollGroup;
        [SerializeField]
        CanvasGroup StandardGroup;
        [SerializeField]
        CanvasGroup ShortGroup;
        [SerializeField]
        ToolTipStackCustom tooltips;

        // Start is called before the first frame update
        void Start()
        {
            StandardGroup.alpha = 0;
            StandardGroup.blocksRaycasts = false;
            StandardGroup.interactable = false;

            ScrollGroup.alpha = 0;
            ScrollGroup.blocksRaycasts = false;
            ScrollGroup.interactable = false;

            ShortGroup.alpha = 0;
            ShortGroup.blocksRaycasts = false;
            ShortGroup.interactable = false;

            ProjectManager.OnFormatSelected += SelectMode;
            // The anonymous handler ignores every step except COMPOSING.
            StateManager.OnStepChanged += (value) =>
            {
                if (value == StateManager.ProjectCreationStep.COMPOSING)
                {
                    SelectMode();
                }
            };
        }

        public void SelectMode()
        {
            // With no comic project selected, every group keeps its current state.
            if (ProjectManager.Instance.isComicProjectSelected)
            {
                if (ProjectManager.Instance.activeComicProject.format == ComicData.Format.INFINITE_SCROLLER)
                {
                    ScrollGroup.alpha = 1;
                    ScrollGroup.blocksRaycasts = true;
                    ScrollGroup.interactable = true;
                    // Only the scroller layout brings up its tooltip stack.
                    tooltips.DisplayStack();

                    StandardGroup.alpha = 0;
                    StandardGroup.blocksRaycasts = false;
                    StandardGroup.interactable = false;

                    ShortGroup.alpha = 0;
                    ShortGroup.blocksRaycasts = false;
                    ShortGroup.interactable = false;
                }
                else if (ProjectManager.Instance.activeComicProject.format == ComicData.Format.WAFFLE)
                {
                    StandardGroup.alpha = 1;
                    StandardGroup.blocksRaycasts = true;
                    StandardGroup.interactable = true;

                    ScrollGroup.alpha = 0;
                    ScrollGroup.blocksRaycasts = false;
                    ScrollGroup.interactable = false;

                    ShortGroup.alpha = 0;
                    ShortGroup.blocksRaycasts = false;
                    ShortGroup.interactable = false;
                }
                else
                {
                    // Any format other than the two above, including values added to
                    // ComicData.Format later, falls through to the short layout.
                    StandardGroup.alpha = 0;
                    StandardGroup.blocksRaycasts = false;
                    StandardGroup.interactable = false;

                    ScrollGroup.alpha = 0;
                    ScrollGroup.blocksRaycasts = false;
                    ScrollGroup.interactable = false;


                    ShortGroup.alpha = 1;
                    ShortGroup.blocksRaycasts = true;
                    ShortGroup.interactable = true;
                }

            }

        }
    }
}
