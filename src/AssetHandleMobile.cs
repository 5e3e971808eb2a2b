/*
 * Slides a panel vertically between a collapsed and an expanded height. It follows the pointer
 * while dragged, animates to one end on release or tap, and collapses when an asset source item is
 * dragged. The drag handlers clear isAnimated, which stops a running Goto coroutine without its
 * final snap.
 */
using PELVOTIX.Editor;
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class AssetHandleMobile : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerClickHandler
{
   [SerializeField] private RectTransform transform;
    [SerializeField] private float threshold = 275;
    [SerializeField] private float initHeight = 138;
    [SerializeField] private float finalHeight = 573;
    [SerializeField] private float AnimationDuration = 1;
    private float heightOffset;
    private bool isAnimated;
    private bool isDragging;

    void OnEnable()
    {
        transform.position = new Vector2(transform.position.x, initHeight);
        AssetSourceItem.OnAssetDragged += Close;
    }

    private void OnDisable()
    {
        AssetSourceItem.OnAssetDragged -= Close;
    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.position = new Vector2(transform.position.x, eventData.position.y + heightOffset);
        isAnimated = false;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Keeps the grab point fixed: with the panel at y 138 and a press at y 100, the offset is
        // 38, so the panel stays 38 above the pointer.
        heightOffset = transform.position.y - eventData.pressPosition.y;
        isAnimated = false;
        isDragging = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Dragging downward collapses the panel; any other direction expands it.
        if (eventData.position.y < eventData.pressPosition.y)
            StartCoroutine(Goto(initHeight));
        else
            StartCoroutine(Goto(finalHeight));
        transform.position = new Vector2(transform.position.x, eventData.position.y + heightOffset);
        isDragging = false;
    }


    IEnumerator Goto(float posy)
    {
        isAnimated = true;
        float t = 0;
        while (isAnimated && t <= AnimationDuration)
        {
            // t counts elapsed seconds and Lerp clamps it to 1, so each frame closes part of the
            // remaining gap, and a frame with t of 1 or more lands on posy.
            transform.position = new Vector2(transform.position.x, Mathf.Lerp(transform.position.y, posy, t));
            t += Time.deltaTime ;
            yield return null;
        }

        if (isAnimated)
        {
            transform.position = new Vector2(transform.position.x, posy);
            isAnimated = false;
        }

        yield return null;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!isDragging && !isAnimated)
        {
            // A height above the threshold counts as open: with the defaults, y 573 collapses to
            // 138 and y 138 expands to 573.
            if (transform.position.y > threshold)
                StartCoroutine(Goto(initHeight));
            else
                StartCoroutine(Goto(finalHeight));
        }
    }

    public void Close(AssetSourceItem item)
    {
        StartCoroutine(Goto(initHeight));
    }
}
