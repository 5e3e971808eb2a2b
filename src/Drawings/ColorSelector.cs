/*
 * Applies a chosen colour to every preview image, then passes it to DrawProperties, which stores
 * it and raises its colour event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Drawings
{
    public class ColorSelector : MonoBehaviour
    {
        [SerializeField] private Image[] MainPreviews;

        private void Start()
        {

        }

        public void SelectPreviewColor(Color color)
        {
            foreach (Image image in MainPreviews)
            {
                image.color = color;
            }

            DrawProperties.Instance.SelectColor(color);
        }
    }
}
