/*
 * One tile in the effect carousel, tied to one serialized effect. Clicking asks the modal to apply
 * that effect, and the modal then calls Refresh on every tile with the new effect and preview
 * sprite.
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
    public class ExportModalEffectButton : MonoBehaviour
    {
        [SerializeField] PostProcessEffect.Effect effect;
        [SerializeField] GameObject Selected;
        [SerializeField] ExportModal modal;
        [SerializeField] TextMeshProUGUI label;
        [SerializeField] Image preview;

        public void OnClick()
        {
            modal.UpdateEffect(effect);
        }

        public void Refresh(PostProcessEffect.Effect selectedEffect, Sprite sprite)
        {
            preview.sprite = sprite;

            // The thumbnail is always updated; on the mobile version the selection mark and label
            // colour are left as they are.
            if (GameManager.IsMobileVersion)
                return;

            Selected.SetActive(effect == selectedEffect);
            if (label != null)
                label.color = ColorManager.Instance.GetColor(effect == selectedEffect ? ColorManager.ColorType.MAIN : ColorManager.ColorType.WHITE);
        }
    }
}
