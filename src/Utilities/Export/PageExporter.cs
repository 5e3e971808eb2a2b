/*
 * Holds a single PageExporter in the static Instance and caches its RectTransform.
 */
using PELVOTIX.Serialization;
using UnityEngine;

namespace PELVOTIX.Utilities.Export
{
    public class PageExporter : MonoBehaviour
    {
        public static PageExporter Instance;

        private RectTransform rect;

        private void Awake()
        {
            // A second instance destroys its whole game object, which keeps the first one
            // registered.
            if (Instance != null)
                Destroy(this.gameObject);
            else
            {
                Instance = this;
                rect = GetComponent<RectTransform>();
            }
        }

        public void ExportPage(PageData page)
        {
        }
    }

}
