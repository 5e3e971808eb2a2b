/*
 * Serializable snapshot of a transform's local position, rotation and scale, plus the rect size
 * when there is one. The Transform constructor checks for a RectTransform at run time, while an
 * argument typed as RectTransform picks the second constructor. The empty constructor leaves every
 * field null.
 */
using System;
using UnityEngine;

namespace PELVOTIX.Serialization
{
    [Serializable]
    public class TransformData
    {
        public Vector3Data position;
        public QuaternionData rotation;
        public Vector3Data scale;

        public Vector2Data dimension;

        public TransformData()
        {

        }

        public TransformData(Transform t)
        {
            position = new Vector3Data(t.localPosition);
            rotation = new QuaternionData(t.localRotation);
            scale = new Vector3Data(t.localScale);
            if (t is RectTransform)
                dimension = new Vector2Data((t as RectTransform).sizeDelta);
        }

        public TransformData(RectTransform t)
        {
            position = new Vector3Data(t.localPosition);
            rotation = new QuaternionData(t.localRotation);
            scale = new Vector3Data(t.localScale);
            dimension = new Vector2Data(t.sizeDelta);
        }
    }
}
