/*
 * One swatch in a color pallet. The color of its ProceduralImage is the color it stands for, and
 * SetColorShape applies that color to shape idShapes of the linked AvatarAnatomyItem. Init must
 * run before the other methods, since it finds or adds the ProceduralImage and looks up an
 * optional ColorSelector on the same object. SetParameter must run before SetColorShape.
 */
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using Color = UnityEngine.Color;

namespace PELVOTIX.Avatar
{
    public class AvatarColorButton : AvatarOptionBouton
    {
        private ProceduralImage imageButton;
        private AvatarAnatomyItem assetAvatar;
        private int idShapes;
        /// <summary>
        /// May stay null, in which case SetColorOfColorPicker only logs a warning.
        /// </summary>
        private ColorSelector colorSelector;

        public void SetColorOfColorPicker(Color color)
        {
            if(colorSelector != null)
            {
                colorSelector.setColorOfColorPicker(color);
            }
            else
            {
                Debug.LogWarning("any colorSelector");
            }
        }

        public void SetParameter(AvatarAnatomyItem newAsset, int newIdShapes)
        {
            this.assetAvatar = newAsset;
            this.idShapes = newIdShapes;
        }

        public void Init()
        {
            base.Init();
            imageButton = GetComponent<ProceduralImage>();
            if (imageButton == null)
            {
                imageButton = gameObject.AddComponent(typeof(ProceduralImage)) as ProceduralImage;
                
            }
            // Unlike the image, the ColorSelector is not added when absent.
            colorSelector = transform.GetComponent<ColorSelector>();
        }

        public void SetColorShape()
        {
            // Reads the color back from the button's image rather than taking a parameter.
            assetAvatar.ChangeColorAndUpdate(idShapes, imageButton.color);
            SetSelected(true);
        }

        public void SetColorButton(Color color)
        {
            imageButton.color = color;
        }

        public void SetColorShapeAndButton(Color color)
        {
            // The button color is set first because SetColorShape reads it back from the image.
            SetColorButton(color);
            SetColorShape();
        }

        public Color GetColorBouton()
        {
            return imageButton.color;
        }
    }
}
