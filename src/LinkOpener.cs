/*
 * Opens the link under the pointer when a click lands on a TextMeshPro link tag; the link ID is
 * passed to the OS as the URL.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class LinkOpener : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        TMP_Text textComponent = GetComponent<TMP_Text>();

        // A null camera fits a Screen Space Overlay canvas.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(textComponent, eventData.position, null);
        if (linkIndex != -1)
        { // If index = -1, then no link is found
            TMP_LinkInfo linkInfo = textComponent.textInfo.linkInfo[linkIndex];
            // Open a URL
            Application.OpenURL(linkInfo.GetLinkID());
        }
    }
}
