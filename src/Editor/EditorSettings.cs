/*
 * Stores page size, margins, padding, border and case colours as a ScriptableObject asset that can
 * be created from the PELVOTIX/Settings entry of Unity's create-asset menu. Every field is public
 * and is read and written directly. The Range attributes clamp only the inspector sliders to
 * 0–100, not assignments made from code.
 */
using FFmpegOut;
using UnityEngine;

namespace PELVOTIX.Editor
{
    /// <summary>
    /// The order value sets where this entry appears among the other items of the create-asset
    /// menu.
    /// </summary>
    [CreateAssetMenu(fileName = "EditorSettings", menuName = "PELVOTIX/Settings", order = 2)]
    public class EditorSettings : ScriptableObject
    {

        [Header("Page settings :")]
        
        [Tooltip("Define the width of the page (will be switch if in landscape mode)")]
        public int width = 650;
        [Tooltip("Define the height of the page (will be switch if in landscape mode)")]
        public int height = 800;
        [Tooltip("Page background Color")]
        public Color pageColor = Color.white;
        [Range(0, 100)][Tooltip("Page background Color")]
        public int gutterWidth = 17;
        [Range(0, 100)]
        public int marginLeft = 10;
        [Range(0, 100)]
        public int marginRight = 10;
        [Range(0, 100)]
        public int marginTop = 10;
        [Range(0, 100)]
        public int marginBottom = 10;
        /// <summary>
        /// The four padding fields have no initializer, so a new asset starts with them at 0. The
        /// margins start at 10.
        /// </summary>
        [Range(0, 100)]
        public int paddingLeft;
        [Range(0, 100)]
        public int paddingRight;
        [Range(0, 100)]
        public int paddingTop;
        [Range(0, 100)]
        public int paddingBottom;

        [Header("Border settigs :")]
        [Tooltip("Color of the frames border")]
        public Color borderColor = Color.black;
        [Tooltip("Width of the frames border")]
        public int borderWidth = 4;
        
        [Header("Case settings :")]
        [Tooltip("Case background color")]
        public Color caseColor = Color.white;
    }
}
