// Stand-in for the Procedural UI Image package's ProceduralImage, written from what src/ calls.
namespace UnityEngine.UI.ProceduralImage
{
    public class ProceduralImage : Image
    {
        [SerializeField] private float borderWidth;
        [SerializeField] private float falloffDistance = 1;

        public float BorderWidth
        {
            get => borderWidth;
            set => borderWidth = value;
        }

        public float FalloffDistance
        {
            get => falloffDistance;
            set => falloffDistance = value;
        }
    }
}
