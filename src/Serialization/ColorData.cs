/*
 * Serializable copy of a Unity Color's four float channels; the parameterless constructor gives
 * all zeros, and GetColor rebuilds a Color from the stored values.
 */
using System;
using UnityEngine;

namespace PELVOTIX.Serialization
{
    [Serializable]
    public class ColorData
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public ColorData()
        {
            r = 0;
            g = 0;
            b = 0;
            a = 0;
        }

        public ColorData(Color c)
        {
            r = c.r;
            g = c.g;
            b = c.b;
            a = c.a;
        }
        public Color GetColor()
        {
            return new Color(r, g, b, a);
        }
    }
}
