/*
 * Two-finger pinch and rotate for an outlined item. StartResize records the item's offset from the
 * finger midpoint, the finger vector, the item's z rotation and its size. ResizeOnTouch then
 * moves, scales and rotates the item relative to that snapshot. Both need two active touches, and
 * StartResize must run first.
 */
using PELVOTIX.Editor.Disposition;
using UnityEngine;

namespace PELVOTIX.Utilities
{
    public class TouchResize : OutlineHandle
    {
        Vector3 MouseOffset;
        Vector3 initialItemSize;
        Vector2 fingerDir;
        float initialZAngle;
        float magnitudeInitial;

        public void StartResize()
        {
            Vector2 touch1 = Input.GetTouch(0).position;
            Vector2 touch2 = Input.GetTouch(1).position;
            Vector3 pos = (touch1 + touch2) / 2;
            MouseOffset = transform.position - pos;

            fingerDir = (touch2 - touch1);
            magnitudeInitial = fingerDir.magnitude;

            initialZAngle = outline.GetItemRotation().z;
            initialItemSize = outline.GetItemSize();
        }

        public void ResizeOnTouch()
        {
            Touch f1 = Input.GetTouch(0);
            Touch f2 = Input.GetTouch(1);
            float magnitude = (f1.position - f2.position).magnitude;
            Vector3 dir = (f2.position - f1.position);

            Vector3 pos = (Vector3)(f2.position + f1.position) / 2 + MouseOffset;
            float angle = Vector2.SignedAngle(fingerDir, dir);

            // Fingers moving from 100 to 150 apart with PageRenderZoom 1 give a ratio of 1.5 times
            // the starting size.
            float ratio = (magnitude / magnitudeInitial) / PageEditor.PageRenderZoom;

            outline.UpdateItemPositionAndScale(pos, initialItemSize * ratio);
            outline.UpdateItemRotation((angle + initialZAngle));
        }
    }

}
