/*
 * Modal that turns a slider value into a case size for the active project. Each slider change
 * stores the value, shows it with a "p" suffix and maps it piecewise onto realsize. SendSize then
 * hands realsize and the inverted isHorizontal flag to ProjectManager and dismisses the modal.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVOTIX;
using PELVOTIX.Utilities;

namespace PELVOTIX.Navigation
{
    public class CasesSizeModal : MonoBehaviour
    {
        [SerializeField]
        private Slider sizeSelector;
        [SerializeField]
        private Text sizeDisplay;

        [SerializeField]
        private int CaseSize = 800;
        private int realsize = 666;
        [SerializeField]
        private bool isHorizontal  = false;

    // Start is called before the first frame update
        void Start()
        {
            sizeSelector.onValueChanged.AddListener(SetSize);
        }

        public void SetSize(float size)
        {
            CaseSize = (int)size;
            sizeDisplay.text = CaseSize.ToString() + "p";
            // The two linear pieces meet where 800 maps to 666. For example, 600 maps to 520.5 and
            // 1000 maps to 777, and the int cast truncates the result.
            if(CaseSize <= 800)
            {
                realsize = (int)Remap(CaseSize, 400, 800, 375, 666);
            }
            else
            {
                realsize = (int)Remap(CaseSize, 800, 1200, 666, 888);
            }

        }

        public float Remap(float value, float from1, float to1, float from2, float to2)
        {
            return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
        }

        public void SendSize()
        {
            ProjectManager.Instance.SetActiveProjectCaseSize(realsize);
            ProjectManager.Instance.SetActiveProjectOrientation(!isHorizontal);
            ModalManager.DissMissModal();
        }
    }
}
