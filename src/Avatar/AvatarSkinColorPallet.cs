/*
 * Skin color variant of the pallet. Init wires each color button to pass its own color to
 * AvatarEditor.ChangeSkinColor and mark itself selected, then selects the button that matches the
 * given skin color.
 */
using UnityEngine;

namespace PELVOTIX.Avatar
{
    public class AvatarSkinColorPallet : AvatarColorPallet
    {
        public void Init(AvatarEditor avatarEditor, Color skinColor)
        {
            fillListButton();
            // With no buttons found, nothing is wired and no default is selected.
            if(listButton.Count != 0)
            {
                foreach (AvatarColorButton colorButton in listButton)
                {
                    colorButton.Init();
                    colorButton.AddEventOnclick(UnSelectAll);
                    colorButton.AddEventOnclick(() => avatarEditor.ChangeSkinColor(colorButton.GetColorBouton()));
                    colorButton.AddEventOnclick(() => colorButton.SetSelected(true));
                }
                updateColorDefault(skinColor);
            }
        }
         
    }
}
