/*
 * Base class that lays out MonoBehaviour items in a row and slides the container so the newest
 * item sits at the parent's origin. AddItem parents each item at itemWidth spacing and starts
 * focusItem. focusItem eases the container's local x to the negative of that item's offset over
 * half a second. Items are kept in insertion order and fetched by index through Get.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PELVOTIX.UI
{
    public abstract class HorizontalCollection<T> : MonoBehaviour {

        private struct Item {
            public T target;
            public Transform transform;
            public int id;
            public Vector3 localOffset;
        }

        protected float itemWidth = 800f;
        private List<Item> items;
        private bool coroutineHandler = false;
        private Item focusedItem;

        private RectTransform rect;

        protected void OnMouseDrag() {
            // Moves focusedItem along its own up axis by 20 units per unit of horizontal mouse
            // movement. Nothing moves while focusedItem holds no transform.
            float delta = Input.GetAxis("Mouse X") * 20f;

            if ( focusedItem.transform != null ) {
                focusedItem.transform.Translate( Vector3.up * delta );
            }
        }

        protected int Count {
            get {
                if ( items == null ) return 0;
                else return items.Count;
            }
        }

        private void Start() {
            rect = GetComponent<RectTransform>();
            // Until Start creates the list, AddItem ignores items and Count reports 0.
            items = new List<Item>();
        }

        protected void AddItem(T item) {
            if ( items == null ) return;
            // T must be a MonoBehaviour; otherwise translated is null and reading its transform
            // throws.
            MonoBehaviour translated = item as MonoBehaviour;

            Item i;
            i.id = items.Count;
            i.target = item;
            // Count is read before the add, so with the default width the offsets run 0, 800,
            // 1600.
            i.localOffset = Vector3.right * itemWidth * Count;

            i.transform = translated.transform;
            i.transform.localPosition = i.localOffset;

            // worldPositionStays false keeps the local position just set, now relative to this
            // container.
            i.transform.SetParent( this.transform, false );

            items.Add(i);

            StartCoroutine( focusItem( i ) );
        }

        private Item GetItem(int id) {
            // The id is the list index, and an id outside the list throws
            // ArgumentOutOfRangeException.
            return items[id];
        }

        protected T Get(int id) {
            return GetItem(id).target;
        }

        IEnumerator focusItem(Item item) {

            // Each start flips the shared flag and keeps its own copy of it. A running animation
            // stops once the flag no longer matches the value it captured.
            coroutineHandler = !coroutineHandler;
            bool coroutineId = coroutineHandler;

            float t = 0f;
            float animationDuration = .5f;

            float source = transform.localPosition.x;
            // Focusing the third item (offset 1600) moves the container to x = -1600, which puts
            // that item at the parent's origin.
            float target = -item.localOffset.x;
            
            while ( t < animationDuration ) {
                if ( coroutineHandler != coroutineId) yield break;

                transform.localPosition = new Vector3(
                    Mathf.Lerp(source, target, Mathf.SmoothStep( 0f, 1f, t / animationDuration ))
                    , transform.localPosition.y
                    , transform.localPosition.z
                );

                t += Time.deltaTime;
                yield return null;
            }

            // Snaps exactly to the target, since the last eased frame stops short of t = 0.5 s.
            transform.localPosition = new Vector3(
                        target
                        , transform.localPosition.y
                        , transform.localPosition.z
            );

            yield return null;
        }
    }
}
