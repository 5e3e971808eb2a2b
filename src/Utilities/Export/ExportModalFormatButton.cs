/*
 * One format choice in the export dialog. OnClick passes its serialized format to the modal, whose
 * RefreshFormat then calls Refresh on every format button.
 */
using PELVOTIX.Editor.Disposition;
using PELVOTIX.UI;
using PELVOTIX.Utilities.Effect;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using Sprite = UnityEngine.Sprite;

namespace PELVOTIX.Utilities.Export
{
    public class ExportModalFormatButton : MonoBehaviour
    {
        [SerializeField] ExportFormat format;
        [SerializeField] Image image;
        [SerializeField] Sprite iconActive;
        [SerializeField] Sprite iconInactive;
        [SerializeField] TextMeshProUGUI label;
        [SerializeField] ExportModal modal;


        public void OnClick()
        {
            modal.UpdateFormat(format);
        }

        public void Refresh(ExportFormat selectedFormat)
        {
            // On mobile the label colour and icon are left unchanged; elsewhere only the matching
            // button shows the MAIN colour and iconActive.
            if (GameManager.IsMobileVersion)
                return;

            label.color = ColorManager.Instance.GetColor(format == selectedFormat ? ColorManager.ColorType.MAIN : ColorManager.ColorType.WHITE);
            image.sprite = format == selectedFormat ? iconActive : iconInactive;
        }

    }
}
