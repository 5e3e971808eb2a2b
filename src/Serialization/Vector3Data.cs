/*
 * Serializable plain copies of Unity's Vector3, Vector2 and Quaternion. Each copies the components
 * in its constructor and rebuilds the Unity value through its As method. The empty constructors
 * leave all components at 0.
 */
using System;
using UnityEngine;

namespace PELVOTIX.Serialization
{
    [Serializable]
    public class Vector3Data
    {
        public float x;
        public float y;
        public float z;
        public Vector3Data()
        {

        }
        public Vector3Data(Vector3 v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
        }

        public Vector3 AsVector3()
        {
            return new Vector3(x, y, z);
        }
    }
    [Serializable]
    public class Vector2Data
    {
        public float x;
        public float y;
        public Vector2Data()
        {

        }
        public Vector2Data(Vector2 v)
        {
            x = v.x;
            y = v.y;
        }
        public Vector2 AsVector2()
        {
            return new Vector2(x, y);
        }
    }

    [Serializable]
    public class QuaternionData
    {
        public float x;
        public float y;
        public float z;
        public float w;
        public QuaternionData()
        {

        }
        public QuaternionData(Quaternion q)
        {
            x = q.x;
            y = q.y;
            z = q.z;
            w = q.w;

        }
        public Quaternion AsQuaternion()
        {
            // The four stored values are used as they are, without normalising, so the rebuilt
            // rotation equals the saved one.
            return new Quaternion(x, y, z, w);
        }
    }
}
