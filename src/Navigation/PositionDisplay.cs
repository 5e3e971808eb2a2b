/*
 * On Start, instantiates one icon prefab into the layout group, keeping its local layout values.
 * It is placed as the first child so it comes before existing children, then activated.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Navigation
{
    public class PositionDisplay : MonoBehaviour
    {
        [SerializeField]
        private GameObject IconPrefab;
        [SerializeField]
        private LayoutGroup panel;

        private void Start()
        {
            InitiateAllPositions();
        }


        private void InitiateAllPositions()
        {
            GameObject item = Instantiate(IconPrefab);
            item.transform.SetParent(panel.transform, false);
            item.transform.SetSiblingIndex(0);
            item.SetActive(true);
        }
    }
}
