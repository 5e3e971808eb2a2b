// Stand-in for Unity's Camera: holds its settings; Render only clears the target to the background colour.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float? fixedAspect;

        // The first enabled camera, in an active object, tagged "MainCamera".
        public static Camera main => Array.Find(FindObjectsOfType<Camera>(), c => c.enabled && c.gameObject.tag == "MainCamera");

        public RenderTexture targetTexture { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public float orthographicSize { get; set; } = 5f;

        public float aspect
        {
            get
            {
                if (fixedAspect.HasValue) return fixedAspect.Value;
                if (targetTexture != null) return (float)targetTexture.width / targetTexture.height;
                return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
            }
            set { fixedAspect = value; }
        }

        public void Render()
        {
            var t = targetTexture;
            if (t == null) return;
            Color32 c = backgroundColor;
            for (int i = 0; i < t.pixels.Length; i++) t.pixels[i] = c;
        }
    }
}
