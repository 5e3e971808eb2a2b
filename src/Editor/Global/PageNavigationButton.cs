/*
 * Forwards a UI click to PageEditor.instance.Navigate with the navigation action set in the
 * inspector, such as next page or previous case.
 */
using UnityEngine;
using PELVOTIX.Editor.Disposition;
namespace PELVOTIX.Editor.Global
{
    public class PageNavigationButton : MonoBehaviour
    {
        public enum PageNavigationAction
        {
            NEXT_PAGE,
            PREVIOUS_PAGE,
            HOME_PAGE,
            NEXT_CASE,
            PREVIOUS_CASE,
            PAGE_VIEW
        }

        [SerializeField] private PageNavigationAction action;
        public void OnClick()
        {
            PageEditor.instance.Navigate(this.action);
        }
    }
}
