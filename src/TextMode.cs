/*
 * Adds text items to page cases by pointer. In text mode, case selection and scrolling are turned
 * off, and pressing on a case picks it as the target and shows a preview image in the overlay. A
 * quick release drops a text of StandardDimension at the pointer. Holding over half a second or
 * moving over 20 pixels switches to dragAndDrop, where the preview becomes a rectangle from the
 * press point and the text takes its size on release when it is large enough. Either way the new
 * text is selected and text mode is left.
 */
using PELVOTIX.Editor;
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Editor.Global;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.UI;

public class TextMode : MonoBehaviour
{
    [SerializeField]
    private GameObject textPreviewPrefabs;
    public bool TexteModeOn { get; private set; }
    [SerializeField]
    private CanvasGroup ToggleDisplay;
    [SerializeField]
    private ScrollRect scrollview;

    private WCase caseTarget;
    private Image textPreview;
    private Vector2 initialPreviewPosition;
    private bool dragAndDrop = false;
    Vector3 dragPos = Vector3.zero;
    private bool isInCase = false;

    [SerializeField]
    Transform overlayTransform;
    float dragTimer = 0.0f;

    /// <summary>
    /// Minimum page-space width or height for a dragged rectangle to be used as the text size.
    /// </summary>
    [SerializeField]
    private float dimensionThreshold = 12; // in pts
    [SerializeField] Vector2 StandardDimension;

    /***********

         DIRECTLY IN EDITOR PAGE
                     *******/

    public void EnterTexteMode()
    {
        TexteModeOn = true;
        CaseSelector.SelectionEnable = false;
        ToggleDisplay.alpha = TexteModeOn ? 1 : 0;
        // Scrolling is off in text mode so that pointer drags draw the preview rectangle instead
        // of moving the view.
        scrollview.enabled = !TexteModeOn;
    }

    public void ExitTextMode()
    {
        TexteModeOn = false;
        CaseSelector.SelectionEnable = true;
        ToggleDisplay.alpha = TexteModeOn ? 1 : 0;
        scrollview.enabled = !TexteModeOn;
    }

    public void SwitchTextMode()
    {
        if (!PageEditor.instance.isToggle)
        {
            TexteModeOn = !TexteModeOn;
            CaseSelector.SelectionEnable = !TexteModeOn;
            ToggleDisplay.alpha = TexteModeOn ? 1 : 0;
            scrollview.enabled = !TexteModeOn;
        }

    }

    void Update()
    {
        if (TexteModeOn && !PageEditor.instance.isToggle)
        {
            if (!dragAndDrop)
            {
                if (Input.GetMouseButton(0) && CaseSelector.GetCaseUnderneath() != null)
                {
                    // Only the first frame of a press picks the target; later frames just advance
                    // the timer. The preview is created once and reused, starting at zero size at
                    // the pointer.
                    if (caseTarget == null)
                    {
                        CaseSelector.Instance.LooseFocus(true);
                        caseTarget = CaseSelector.GetCaseUnderneath();
                        dragTimer = 0;
                        dragPos = Input.mousePosition;

                        if (textPreview == null)
                        {
                            textPreview = Instantiate(textPreviewPrefabs).GetComponent<Image>();
                            textPreview.rectTransform.SetParent(overlayTransform);
                            textPreview.transform.localScale = Vector3.one;
                            textPreview.rectTransform.pivot = new Vector2(0.5f, 0.5f);
                        }
                        textPreview.rectTransform.sizeDelta = Vector2.zero;
                        textPreview.gameObject.SetActive(true);
                        textPreview.rectTransform.position = Input.mousePosition;
                        // The press point in overlay local space, which is the fixed corner of the
                        // drag rectangle.
                        initialPreviewPosition = overlayTransform.InverseTransformPoint(Input.mousePosition);
                    }

                    dragTimer += Time.deltaTime;

                    if (dragTimer > 0.5f || Vector3.Distance(Input.mousePosition, dragPos) > 20)
                    {
                        dragTimer = 0.0f;
                        dragAndDrop = true;

                    }

                }


                // A release before the drag threshold places a standard-size text centred at the
                // release point.
                if (Input.GetMouseButtonUp(0) && caseTarget != null)
                {
                    dragPos = Input.mousePosition;
                    if (textPreview == null)
                    {
                        textPreview = Instantiate(textPreviewPrefabs).GetComponent<Image>();
                        textPreview.rectTransform.SetParent(overlayTransform);
                        textPreview.transform.localScale = Vector3.one;
                        textPreview.rectTransform.pivot = new Vector2(0.5f, 0.5f);
                    }
                    textPreview.rectTransform.sizeDelta = StandardDimension;
                    textPreview.gameObject.SetActive(true);
                    textPreview.rectTransform.position = Input.mousePosition;
                    initialPreviewPosition = overlayTransform.InverseTransformPoint(Input.mousePosition);

                    TextItem textInstance = ItemWrapperFactory.GetTextItem();
                    var content = new TextData(TextItem.Preset);
                    textInstance.SetContent(content);
                    caseTarget.CaseContent.receiveText(textInstance);
                    // Passing true keeps the world position when reparenting under the case's
                    // content anchor; the position is then set to the preview's position.
                    textInstance.transform.SetParent(caseTarget.CaseContent.ContentAnchor.transform, true);
                    textInstance.transform.localScale = Vector3.one;
                    textInstance.gameObject.transform.position = textPreview.transform.position;
                    // Dividing by the zoom product keeps the on-screen size: StandardDimension
                    // (200, 100) with Zoom 2 and PageRenderZoom 1 gives a sizeDelta of (100, 50).
                    textInstance.gameObject.GetComponent<RectTransform>().sizeDelta = textPreview.rectTransform.sizeDelta / (PageEditor.Zoom * PageEditor.PageRenderZoom);
                    textInstance.gameObject.SetActive(true);
                    caseTarget = null;
                    textPreview.gameObject.SetActive(false);
                    // The previously selected item is deselected before the new text becomes
                    // CurrentItem. Only this click path also calls HandleSelection.
                    CaseSelector.Instance.CurrentItem?.Select(false);
                    CaseSelector.Instance.CurrentItem = textInstance;
                    textInstance.Select(true);
                    textInstance.HandleSelection();
                    dragAndDrop = false;

                    ExitTextMode();
                }



            }
            else
            {

                if (Input.GetMouseButton(0))
                {
                    // Pressing the right button during a drag cancels it. With caseTarget cleared,
                    // the next frame with no button down resets dragAndDrop without creating text.
                    if (Input.GetMouseButton(1))
                    {

                        caseTarget = null;
                        textPreview.gameObject.SetActive(false);
                        return;
                    }
                    Vector2 current = overlayTransform.InverseTransformPoint(Input.mousePosition);
                    // The preview is centred between the press point and the pointer and sized to
                    // their distance: press (0, 0) and pointer (100, -40) give centre (50, -20)
                    // and size (100, 40).
                    textPreview.rectTransform.localPosition = (current - initialPreviewPosition) / 2 + initialPreviewPosition;
                    textPreview.rectTransform.sizeDelta = new Vector2(Mathf.Abs((current - initialPreviewPosition).x),
                                                                     Mathf.Abs((current - initialPreviewPosition).y));
                }
                else if (!Input.GetMouseButtonUp(0))
                {
                    // Reached on the frame after the release: on the release frame
                    // GetMouseButtonUp is true, so neither branch runs.
                    if (caseTarget != null)
                    {
                        TextItem textInstance = ItemWrapperFactory.GetTextItem();
                        var content = new TextData(TextItem.Preset);
                        textInstance.SetContent(content);
                        caseTarget.CaseContent.receiveText(textInstance);
                        textInstance.transform.SetParent(caseTarget.CaseContent.ContentAnchor.transform, true);
                        textInstance.transform.localScale = Vector3.one;
                        textInstance.gameObject.transform.position = textPreview.transform.position;
                        // The rectangle is used if either side reaches the threshold in screen
                        // units. Threshold 12 with a zoom product of 2 needs 24, so a 30 by 5
                        // rectangle qualifies; smaller ones get StandardDimension.
                        if (textPreview.rectTransform.sizeDelta.x >= dimensionThreshold * PageEditor.Zoom * PageEditor.PageRenderZoom ||
                           textPreview.rectTransform.sizeDelta.y >= dimensionThreshold * PageEditor.Zoom * PageEditor.PageRenderZoom)
                        {
                            textInstance.gameObject.GetComponent<RectTransform>().sizeDelta =
                             textPreview.rectTransform.sizeDelta / (PageEditor.Zoom * PageEditor.PageRenderZoom);
                        }
                        else
                        {
                            textInstance.gameObject.GetComponent<RectTransform>().sizeDelta =
                             StandardDimension / (PageEditor.Zoom * PageEditor.PageRenderZoom);
                        }
                        textInstance.gameObject.SetActive(true);
                        caseTarget = null;
                        textPreview.gameObject.SetActive(false);
                        CaseSelector.Instance.CurrentItem?.Select(false);
                        CaseSelector.Instance.CurrentItem = textInstance;
                        textInstance.Select(true);
                        dragAndDrop = false;

                        ExitTextMode();

                    }
                    else
                        dragAndDrop = false;
                }
            }
        }
    }

}
