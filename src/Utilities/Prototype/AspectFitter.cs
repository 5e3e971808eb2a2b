using UnityEngine;

namespace PELVOTIX.Utilities.Prototype
{
    /// <summary>
    /// Scales the object by camera aspect relative to 9:16; at 9:16 the scale is 1.
    /// </summary>
    public class AspectFitter : MonoBehaviour
    {
        float currentRatio;

        float defaultRatio = 9 / 16f;

        Camera camera;
        // Start is called before the first frame update
        void Start()
        {
            currentRatio = defaultRatio;
            camera = Camera.main;
        }

        // Update is called once per frame
        void Update()
        {
            if (currentRatio != camera.aspect)
                Refresh();
        }

        private void Refresh()
        {
            // This reduces to 9/16 × aspect. A 16:9 screen (1.78) gives about 1.0, a 9:16 screen
            // gives about 0.32.
            transform.localScale = Vector3.one * (defaultRatio / (1 / (camera.aspect)));
            currentRatio = camera.aspect;
        }
    }
}
