/*
 * Keeps at most one option highlighted. Init gathers the buttons and selects one by index, and
 * SetSelectedButton clears every outline first and skips indexes past the end of the list.
 */
using UnityEngine;
using UnityEngine.UI;
namespace PELVOTIX.Avatar
{



    public class AvatarPalletOpButton : AvatarPallet<AvatarOptionBouton>
    {

        public void Init(int index)
        {
            fillListButton();
            SetSelectedButton(index);
        }

        public void SetSelectedButton(int index)
        {
            UnSelectAll();
            if (index < listButton.Count)
            {
                listButton[index].SetSelected(true);
            }
        }

    }
}
