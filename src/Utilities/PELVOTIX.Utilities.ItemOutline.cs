/*
 * Draws a frame around one selected editor item and lets child handles edit that item through it.
 * Awake gives every OutlineHandle child a reference to this outline, and those handles call the
 * UpdateItem methods to move, resize or rotate the selected item. Each frame while followItem is
 * true, Update copies the item's position, rotation, zoom-scaled size and local scale onto the
 * frame, so handle edits reach the outline without the handles touching it. ChangeSelectedItem
 * works as a toggle: passing the current item again clears the selection and hides the frame.
 */
using System.Collections;
using PELVOTIX.Editor;
using PELVOTIX.Editor.Global;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Utilities
{
    /// <summary>
    /// Delimitation lines around asset relative to selection and hovering
    /// </summary>
    public class ItemOutline : MonoBehaviour
    {
        /// <summary>
        /// Easing curve sampled with the snap animation's 0..1 progress; its output is the
        /// interpolation factor for position, rotation and size.
        /// </summary>
        [SerializeField]
        private AnimationCurve snapCurve;

        /// <summary>
        /// Snap animation length in seconds; at 0 the loop body never runs, so only the
        /// end-of-animation steps apply.
        /// </summary>
        [SerializeField]
        [Range(0, 0.4f)]
        private float animationDuration = 0.2f;

        [SerializeField]
        private Image lockImage;

        /// <summary>
        /// Item the frame follows; null means nothing is selected, and the UpdateItem and GetItem
        /// methods dereference it without a check.
        /// </summary>
        private ItemWrapper selectedItem;
        /// <summary>
        /// Flipped each time a snap animation starts; a running animation compares it with the
        /// value it captured to find out that a newer one has taken over.
        /// </summary>
        private bool isRunning;
        /// <summary>
        /// While false, Update stops tracking the item so an animation can drive the frame on its
        /// own.
        /// </summary>
        private bool followItem = true;
        private RectTransform rectTransform;
        public RectTransform RectTransform { get { return rectTransform; } }

        [SerializeField]
        private Image overView;

        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            // Each handle gets a back-reference to this outline so its pointer events can edit the
            // selected item.
            OutlineHandle[] handles = GetComponentsInChildren<OutlineHandle>();
            foreach (OutlineHandle handle in handles)
            {
                handle.InitHandle(this);
            }

            // The preview image is kept out of UI raycasts so it does not intercept pointer events
            // meant for the elements beneath it.
            overView.raycastTarget = false;
        }

        void Update()
        {

            if (selectedItem != null && followItem)
            {
                transform.position = GetItemPosition();
                // Item size is multiplied by the editor zoom: a 100x50 item at zoom 2 gives a
                // 200x100 frame.
                rectTransform.sizeDelta = EditorManager.Instance.Zoom*GetItemSize();
                transform.rotation = selectedItem.GetTransform().rotation;
                overView.gameObject.transform.localScale = selectedItem.GetTransform().localScale;
            }

        }

        /// <summary>
        /// rotation of the item
        /// </summary>
        internal void UpdateItemRotation(float angle)
        {
            // Builds a rotation about the Z axis only, with angle in degrees; for example, 90
            // turns the item a quarter turn.
            selectedItem.GetTransform().rotation = Quaternion.Euler(Vector3.forward * angle);
        }

        /// <summary>
        /// Places the frame directly without zoom scaling; a zero size also hides it, which is how
        /// deselection removes it.
        /// </summary>
        public void UpdateOutline(Vector3 position, Quaternion rotation, Vector3 size)
        {
            transform.position = position;
            transform.rotation = rotation;
            rectTransform.sizeDelta = size;
            if (size == Vector3.zero)
            {
                gameObject.SetActive(false);
            }
        }

        public void UpdateItemPositionAndScale(Vector3 position, Vector2 scale)
        {
            selectedItem.GetTransform().position = position;
            selectedItem.ApplySize(scale);
        }

        public void UpdateItemPosition(Vector3 position)
        {
            selectedItem.GetTransform().position = position;
        }

        public Vector3 GetItemPosition()
        {
            return selectedItem.GetTransform().position;
        }

        public Vector3 GetItemSize()
        {
            return selectedItem.GetRectSize();
        }

        public Vector3 GetItemRotation()
        {
            return selectedItem.GetTransform().rotation.eulerAngles;
        }

        public ItemWrapper GetSelectedItem()
        {
            return selectedItem;
        }

        /// <summary>
        /// For multiple selection particularly
        /// </summary>
        public void UpdateSelection(Vector2 size, Vector2 pos)
        {
            // If the frame was hidden, it is only reactivated and the method returns, so the
            // zero-size check cannot hide it in the same call; a first call with zero size
            // therefore shows an empty frame.
            transform.position = pos;
            rectTransform.sizeDelta = size;
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
                return;
            }

            if (size == Vector2.zero)
            {
                gameObject.SetActive(false);
            }
        }

        public void ChangeSelectedItem(ItemWrapper it)
        {
            // Asset items get a preview that copies the sprite from the asset's own Image
            // component; other items hide the preview.
            if (it is AssetItem) 
            {
                overView.gameObject.SetActive(true);
                overView.gameObject.transform.localScale = it.GetTransform().localScale;
                overView.sprite = ((AssetItem) it).gameObject.GetComponent<Image>().sprite;
            }
            else 
            {
                overView.gameObject.SetActive(false);
            }

            // Selecting the already selected item toggles it off: the reference is cleared first
            // so Update stops following, then the zero size hides the frame.
            if (selectedItem == it)
            {
                selectedItem = null;
                UpdateOutline(it.GetTransform().position, it.GetTransform().rotation, Vector3.zero);

                GroupItem groupItControl = it as GroupItem;
                if (groupItControl != null)
                {
                    // Deselecting a group also dissolves it through MultipleSelection.
                    MultipleSelection.Instance.DeselectGroup(groupItControl);
                }
                
            }
            else
            {
                selectedItem = it;
                // A frame brought back from hidden starts at the item's pose with zero size, so it
                // does not keep the size from its previous target.
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                    transform.position = it.GetTransform().position;
                    transform.rotation = it.GetTransform().rotation;
                    rectTransform.sizeDelta = Vector3.zero;
                }

                // The raw rect size is used here; Update rescales it by zoom on later frames while
                // the item stays selected.
                UpdateOutline(it.GetTransform().position, it.GetTransform().rotation, it.GetRectSize());
            }

            
        }

        public void ActiveLockImage(bool active)
        {
            lockImage.gameObject.SetActive(active);
        }


        /*------------------------------------------------------------------------------------------------
         /// ANIMATIONS
         /// ----------------------------------------------------------------------------------------------*/
        private IEnumerator ChangeOutlineTarget(Vector3 targetPos, Quaternion targetRot, Vector3 targetSize)
        {
            // runId is the new value of isRunning; starting another animation flips isRunning
            // again, so this loop sees the mismatch and exits.
            bool runId = !isRunning;
            isRunning = !isRunning;
            followItem = false;
            float timePassed = 0;
            Vector3 initialPos = transform.position;
            Quaternion initialRot = transform.rotation;
            Vector3 initialSize = rectTransform.sizeDelta;
            while (timePassed < animationDuration)
            {
                if (runId != isRunning)
                {
                    yield break;
                }

                // Progress is timePassed / animationDuration; for example, 0.1 s into a 0.2 s
                // animation samples the curve at 0.5.
                transform.position = Vector3.Lerp(initialPos, targetPos, snapCurve.Evaluate(timePassed / animationDuration));
                transform.rotation = Quaternion.Slerp(initialRot, targetRot, snapCurve.Evaluate(timePassed / animationDuration));
                // The target size is zoom-scaled, as it is in Update.
                rectTransform.sizeDelta = Vector3.Lerp(initialSize, targetSize * EditorManager.Instance.Zoom, snapCurve.Evaluate(timePassed / animationDuration));
                timePassed += Time.deltaTime;
                yield return null;
            }

            // A zero target size means the frame snaps away, so it is hidden once the animation
            // ends.
            if (targetSize == Vector3.zero)
            {
                gameObject.SetActive(false);
            }

            followItem = true;
            yield return null;
        }
    } 
}
