/*
 * A tab button in the format help modal: clicking it asks the modal to show this tab's state, and
 * the modal's event then reaches every tab and panel.
 */
using UnityEngine;

using PELVOTIX.Navigation;

namespace PELVOTIX.Utilities
{
    public class FormatTab : Tab<FormatModal.Tabs>
    {
        [SerializeField] FormatModal modal;
        public override void OnClick()
        {
            if(modal != null)
            {
                // This tab's own look is also updated through the event below, not set directly
                // here.
                modal.DisplayTab(state);
            }
        }
        
        public override void Subscribe()
        {
            if(modal != null)
            {
                modal.OnTabChanged += HandleTabChanged; 
            }
        }

        public override void UnSubscribe()
        {
            if(modal != null)
            {
                modal.OnTabChanged -= HandleTabChanged; 
            }
        }
    }
}
