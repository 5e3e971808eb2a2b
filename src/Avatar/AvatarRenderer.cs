/*
 * Declares a component whose only member is a private AvatarData field.
 */
using UnityEngine;
using UnityEngine.UI.ProceduralImage;
using Debug = UnityEngine.Debug;

namespace PELVOTIX.Avatar
{
    public class AvatarRenderer : MonoBehaviour
    {
        private AvatarData data;
    }
}
