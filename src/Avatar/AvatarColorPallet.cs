/*
 * Row of color buttons for one shape of an anatomy item. Refresh links every button to the item
 * and the shape index, then selects the button whose color matches the shape's current color. When
 * no button matches, the first button is recolored to that color and selected, so the current
 * color always has a swatch to show it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Avatar
{
    public class AvatarColorPallet : AvatarPallet<AvatarColorButton>
    {
        private void InitColorButtonList()
        {
            fillListButton();
            if (listButton.Count != 0)
            {
                foreach (AvatarColorButton colorButton in listButton)
                {
                    colorButton.Init();
                    colorButton.AddEventOnclick(UnSelectAll);
                    colorButton.AddEventOnclick(colorButton.SetColorShape);
                }
            }
        }

        public void Refresh(AvatarAnatomyItem newAsset, int newIdShapes, Color newColor)
        {
            // Buttons are collected and wired only on a Refresh that finds the list missing or
            // empty.
            if(this.listButton == null || this.listButton.Count == 0)
            {
                InitColorButtonList();
            }

            foreach (AvatarColorButton colorButton in listButton)
            {
                // Every swatch in the row points at the same item and shape, so any click recolors
                // that one shape.
                colorButton.SetParameter(newAsset, newIdShapes);
            }

            updateColorDefault(newColor);
            // Runs after the default is chosen on every Refresh.
            ResetScollContantPosition();
        }

        public void updateColorDefault(Color color)
        {
            if(this.listButton != null)
            {
                UnSelectAll();
                // Uses Color equality to find a swatch that already shows this color.
                AvatarColorButton sameColorBtn = this.listButton.Find(x => x.GetColorBouton() == color);
                if (sameColorBtn != null)
                {
                    sameColorBtn.SetSelected(true);
                }
                else
                {
                    // The fallback overwrites swatch 0 and pushes the color to its color picker,
                    // if it has one.
                    this.listButton[0].SetColorButton(color);
                    this.listButton[0].SetSelected(true);
                    this.listButton[0].SetColorOfColorPicker(color);
                }

            }
            else
            {
                Debug.LogError("listButton of AvatarSkinEditor is empty");
            }
        }
    }
}
