/*
 * Drives one numeric setting as 0 or 1 from a toggle. When the setting is on, the side bar fades
 * out and stops taking input while the exit button appears; when it is off, the reverse happens.
 * Turning it on subscribes Close to project closing, so closing the active project turns it off.
 * Turning it off or destroying the field removes that subscription.
 */
namespace PELVOTIX.Editor
{
    using UnityEngine;
    using PELVOTIX.Navigation;

    public class SideBarBooleanField : SideBarField<PropertiesPanel.NumericSettings, int>
    {
        #region SerializeFields

        [SerializeField] private CanvasGroup sideBar;
        [SerializeField] private CanvasGroup exitModeButton;

        #endregion

        #region SideBarField

        public override void RefreshSelection(PropertiesPanel.PropertiesMode newMode)
        {
            // The value is read back from the panel rather than derived from the mode, so the
            // display also follows undo and redo, which raise OnModeChanged.
            UpdateDisplay((int)PropertiesPanel.Instance.GetNumeric(action) == 1);
        }

        private void UpdateDisplay(bool b)
        {
            sideBar.alpha = b ? 0 : 1;
            sideBar.interactable = !b;
            sideBar.blocksRaycasts = !b;

            exitModeButton.alpha = b ? 1 : 0;
            exitModeButton.interactable = b;
            exitModeButton.blocksRaycasts = b;
        }

        public override void UpdateData(int data)
        {
            PropertiesPanel.Instance.UpdateNumeric(data, action);
        }

        #endregion

        #region Public Behaviour

        public void ValueChanged(bool b) // Called by UI Toggle
        {
            if (b)
            {
                ProjectManager.OnCloseActiveProject += Close;
            }
            else
            {
                ProjectManager.OnCloseActiveProject -= Close;
            }

            UpdateData(b ? 1 : 0);
            UpdateDisplay(b);
        }

        public void Close() // Called by Button
        {
            // Routing through ValueChanged keeps the unsubscription, the data write and the
            // display change together.
            ValueChanged(false);
        }

        protected override void OnDestroy()
        {
            ProjectManager.OnCloseActiveProject -= Close;
            base.OnDestroy();
        }

        #endregion
    }
}
