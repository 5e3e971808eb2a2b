/*
 * Shows the CanvasGroup fully when On is true, otherwise makes it fully transparent.
 */
using UnityEngine;


public class ToggleVisualHandler : MonoBehaviour
{
    [SerializeField] CanvasGroup targetGraphic;
    public void Switch(bool On)
    {
        targetGraphic.alpha = On ? 1 : 0;
    }
}
