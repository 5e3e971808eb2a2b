/*
 * Adds a new text item to the case currently open in the editor and makes it the one selected
 * item. A click on the bar button toggles the bar between its text state and its folded state,
 * depending on whether the button currently has focus.
 */
using PELVOTIX.Editor;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.UI;
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Editor.Global;
using TMPro;
namespace PELVOTIX.Mobile.Edition {
    public class BarTextButton : BarButton
    {
        TextItem currentText;

        public void NewTextField()
        {
            TextItem item = ItemWrapperFactory.GetTextItem();
            TextData s = new TextData(TextItem.Preset);

            WCase c = EditorManager.Instance.GetCurrentCase() as WCase;

            item.SetContent(s);
            c.CaseContent.receiveText(item);
            item.transform.SetParent(c.CaseContent.ContentAnchor.transform,
                true);
            item.transform.localScale = Vector3.one;
            item.gameObject.transform.position = c.transform.position;
            // The fixed 380x240 size is divided by the page zoom, so the box looks the same on
            // screen at any zoom; at zoom 2 it is 190x120 in local units.
            item.gameObject.GetComponent<RectTransform>().sizeDelta =
                new Vector2(380, 240) / PageEditor.PageRenderZoom;
            item.gameObject.SetActive(true);
            // The previous item is deselected before the new one takes over, so only one item
            // shows as selected.
            CaseSelector.Instance.CurrentItem?.Select(false);
            CaseSelector.Instance.CurrentItem = item;
            item.Select(true);
            currentText = item;
        }

        public override void OnClick()
        {
            if (Bar.Instance != null)
            {
                Bar.Instance.SetState(isFocus ? Bar.BarState.FOLD :
                    Bar.BarState.TEXT);
            }
        }
    }

}
