/*
 * Sets the reading direction, orientation and format of the active project from two pairs of
 * toggles that exclude each other. Each setter stores its value and switches the partner toggle to
 * the opposite state. Select passes the three values to ProjectManager and closes the modal.
 */
using UnityEngine;
using PELVOTIX.Serialization;
using UnityEngine.UI;
using PELVOTIX.Navigation;
using PELVOTIX.Utilities;

    public class OrientationModal : MonoBehaviour
    {
        [SerializeField]
        ComicData.Format targetFormat;
       
			[SerializeField] Toggle Portrait;
			[SerializeField] Toggle Paysage;
			[SerializeField] Toggle LeftRight;
			[SerializeField] Toggle RightLeft;
		
         bool leftToRight; bool vertical;

        /// <summary>
        /// Defaults to portrait and left-to-right, matching the stored flags.
        /// </summary>
        void Start()
        {
            Portrait.isOn = true;
            Paysage.isOn = false;
            LeftRight.isOn = true;
            RightLeft.isOn = false;
            leftToRight = true;
            vertical = true;
        }
        public void SetVertical(bool v)
        {
            vertical = v;
            // Keeps the pair exclusive: choosing portrait turns landscape off, and the reverse.
            Paysage.isOn = !v;
        }
        public void SetHorizontal(bool h)
        {
            vertical = !h;
            Portrait.isOn = !h;
        }
        public void SetOrientationLR(bool lr)
        {
            leftToRight = lr;
            RightLeft.isOn = !lr;
        }
        public void SetOrientationRL(bool rl)
        {
            // Right-to-left on means leftToRight is false, and the left-to-right toggle is turned
            // off.
            leftToRight = !rl;
            LeftRight.isOn = !rl;
        }

        /// <summary>
        /// The chosen target format is applied together with the two toggle values.
        /// </summary>
        public void Select()
        {
            ProjectManager.Instance.SetActiveProjectReadingSense(leftToRight);
            ProjectManager.Instance.SetActiveProjectOrientation(vertical);
			ProjectManager.Instance.SetActiveProjectFormat(targetFormat);
			ModalManager.DissMissModal();
		}
    }
