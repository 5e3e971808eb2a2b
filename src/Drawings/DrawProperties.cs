/*
 * Holds the current drawing settings on a single instance that UI callbacks change: tool, shape,
 * mode, type, size, colour, texture, falloff, ratio and wand sensibility. Each selection method
 * sets a fixed combination of settings and then raises static events, so panels can subscribe
 * without holding a reference. Selecting the tool that is already active toggles back to no tool.
 * AssetEditorManager calls Initialise when opening and Quit when closing; both reset to None and
 * announce it.
 */
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Drawings
{
    public class DrawProperties : MonoBehaviour
    {
        /// <summary>
        /// Shapes are sent to OnDrawShapeChanged as ints: None is 0, Round 1, Square 2 and Texture
        /// 3.
        /// </summary>
        public enum DrawShape
        { None, Round, Square, Texture }

        public enum DrawMode
        { None, Spray, Line, SingleClick, DragZone, MagicWand, PaintBucket }

        public enum DrawType
        { None, Erase, Replace, Interpolate }

        public enum DrawTool
        { None, Spray, Eraser, Pen, Biseau, MagicWand, PaintBucket, EyeDropper }

        /// <summary>
        /// The events are static, so subscribers reach them without a reference to Instance; each
        /// raise uses ?. so a raise with no subscribers does nothing.
        /// </summary>
        public delegate void IntPropertiesDelegate(int newPropertyValue);
        public static IntPropertiesDelegate OnDrawSizeChanged;
        public static IntPropertiesDelegate OnDrawShapeChanged;

        public delegate void FloatPropertiesDelegate(float newPropertyValue);
        public static FloatPropertiesDelegate OnSensibilityChanged;

        public delegate void TexturePropretiesDelegate(Texture2D newPropertyValue);
        public static TexturePropretiesDelegate OnDrawTextureChange;

        public delegate void ToolChangedDelegate(DrawTool drawTool);
        public static ToolChangedDelegate OnToolChanged;

        public delegate void ColorChangedDelegate(Color newColor);
        public static ColorChangedDelegate OnColorChanged;

        [SerializeField] private ColorPicker picker;

        public static DrawProperties Instance
        {
            get; private set;
        }

        [SerializeField] private int drawSize = 1;
        [SerializeField] private Texture2D drawTexture;
        [SerializeField] private DrawShape toolShape;
        [SerializeField] private DrawMode toolMode;
        [SerializeField] private DrawType toolType;

        [SerializeField] private DrawTool tool;

        /// <summary>
        /// Wand tolerance from 0 to 1; SelectSensibilty clamps any new value into that range.
        /// </summary>
        [SerializeField] private float wandSensibility = .5f;

        [SerializeField] private Color drawColor = Color.black;

        /// <summary>
        /// Stored exactly as set, but the FallOff property reads it as an absolute value, so -0.3
        /// reads back as 0.3.
        /// </summary>
        [SerializeField] private float fallOff;

        [SerializeField] private float ratio = 10;

        public DrawShape ToolShape
        {
            get => toolShape;
            set
            {
                toolShape = value;
            }
        }

        public DrawMode ToolMode
        {
            get => toolMode;
            set
            {
                toolMode = value;
            }
        }
        public DrawType ToolType
        {
            get => toolType;
            set
            {
                toolType = value;
            }
        }

        public int DrawSize
        {
            get => drawSize;
            set
            {
                drawSize = value;
            }
        }

        public Color DrawColor
        {
            get => drawColor;
            set
            {
                drawColor = value;
            }
        }
        public Texture2D DrawTexture
        {
            get => drawTexture;
            set
            {
                drawTexture = value;
            }
        }
        public float FallOff
        {
            get => Mathf.Abs(fallOff);
            set
            {
                fallOff = value;
            }
        }

        public float Ratio
        {
            get => ratio;
            set
            {
                ratio = value;
            }
        }

        public float WandSensibility
        {
            get => wandSensibility;
            set => wandSensibility = value;
        }

        public DrawTool Tool
        {
            get => tool;
            set
            {
                tool = value;
            }
        }

        #region Initialisation
        /// <summary>
        /// The first instance to wake becomes Instance; any later one destroys only its own
        /// component.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                DestroyImmediate(this);
            }
        }

        /// <summary>
        /// Resets tool, mode, type and shape to None and announces None, which makes the option
        /// panels hide their main section.
        /// </summary>
        public void Initialise()
        {
            ToolMode = DrawMode.None;
            ToolType = DrawType.None;
            ToolShape = DrawShape.None;
            Tool = DrawTool.None;
            OnToolChanged?.Invoke(Tool);
        }

        public void Quit()
        {
            ToolMode = DrawMode.None;
            ToolType = DrawType.None;
            ToolShape = DrawShape.None;
            Tool = DrawTool.None;
            OnToolChanged?.Invoke(Tool);
        }

        /// <summary>
        /// Announces None each time this component is enabled, without changing any field.
        /// </summary>
        private void OnEnable()
        {
            OnToolChanged?.Invoke(DrawTool.None);
        }
        #endregion

        #region Buttons reactions

        /// <summary>
        /// Pen sets Replace type, Round shape and Line mode; calling it while Pen is active clears
        /// the tool instead. The shape event fires before the tool event.
        /// </summary>
        public void SelectRoundTool()
        {
            if (Tool == DrawTool.Pen)
            {
                SelectNone();
            }
            else
            {
                ToolType = DrawType.Replace;
                ToolShape = DrawShape.Round;
                ToolMode = DrawMode.Line;
                Tool = DrawTool.Pen;
                OnDrawShapeChanged?.Invoke((int)ToolShape);

                OnToolChanged?.Invoke(Tool);
            }

        }

        /// <summary>
        /// Biseau uses the same Replace type and Line mode as Pen, with a Square shape.
        /// </summary>
        public void SelectBizeauTool()
        {
            if (Tool == DrawTool.Biseau)
            {
                SelectNone();
            }
            else
            {
                ToolType = DrawType.Replace;
                ToolShape = DrawShape.Square;
                ToolMode = DrawMode.Line;
                Tool = DrawTool.Biseau;
                if (OnDrawShapeChanged != null)
                {
                    OnDrawShapeChanged?.Invoke((int)ToolShape);
                }
                if (OnToolChanged != null)
                {
                    OnToolChanged?.Invoke(Tool);
                }
            }
        }

        /// <summary>
        /// Eraser uses the Erase type with the round shape and line mode, and toggles like the
        /// other tools.
        /// </summary>
        public void SelectEraser()
        {
            if (Tool == DrawTool.Eraser)
            {
                SelectNone();
            }
            else
            {
                ToolType = DrawType.Erase;
                ToolShape = DrawShape.Round;
                ToolMode = DrawMode.Line;
                Tool = DrawTool.Eraser;

                if (OnDrawShapeChanged != null)
                {
                    OnDrawShapeChanged?.Invoke((int)ToolShape);
                }
                if (OnToolChanged != null)
                {
                    OnToolChanged?.Invoke(Tool);
                }
            }
        }

        /// <summary>
        /// Spray uses the Texture shape, which pairs with drawTexture, and the Interpolate type.
        /// </summary>
        public void SelectSpray()
        {
            if (Tool == DrawTool.Spray)
            {
                SelectNone();
            }
            else
            {
                ToolType = DrawType.Interpolate;
                ToolShape = DrawShape.Texture;
                ToolMode = DrawMode.Spray;
                Tool = DrawTool.Spray;

                OnDrawShapeChanged?.Invoke((int)ToolShape);
                OnToolChanged?.Invoke(Tool);
            }
        }

        /// <summary>
        /// Wand, bucket and eye dropper set the shape to None and their own mode, but leave
        /// ToolType at whatever the previous tool set.
        /// </summary>
        public void SelectMagicWand()
        {
            if (Tool == DrawTool.MagicWand)
            {
                SelectNone();
            }
            else
            {
                Tool = DrawTool.MagicWand;
                ToolShape = DrawShape.None;
                ToolMode = DrawMode.MagicWand;
                OnDrawShapeChanged?.Invoke((int)ToolShape);
                OnToolChanged?.Invoke(Tool);
            }
        }

        public void SelectPaintBucket()
        {
            if (Tool == DrawTool.PaintBucket)
            {
                SelectNone();
            }
            else
            {
                Tool = DrawTool.PaintBucket;
                ToolShape = DrawShape.None;
                ToolMode = DrawMode.PaintBucket;
                OnDrawShapeChanged?.Invoke((int)ToolShape);
                OnToolChanged?.Invoke(Tool);
            }
        }

        public void SelectEyeDrop()
        {
            if (Tool == DrawTool.EyeDropper)
            {
                SelectNone();
            }
            else
            {
                Debug.Log("Select eye drop");

                Tool = DrawTool.EyeDropper;
                ToolShape = DrawShape.None;
                // The eye dropper acts on single clicks rather than on dragged lines.
                ToolMode = DrawMode.SingleClick;
                OnDrawShapeChanged?.Invoke((int)ToolShape);
                OnToolChanged?.Invoke(Tool);
            }
        }

        /// <summary>
        /// Clears tool, shape and mode and raises both events; ToolType keeps its last value.
        /// </summary>
        public void SelectNone()
        {

            Tool = DrawTool.None;

            ToolShape = DrawShape.None;
            ToolMode = DrawMode.None;
            OnDrawShapeChanged?.Invoke((int)ToolShape);
            OnToolChanged?.Invoke(Tool);
        }

        public void SelectSize(float value)
        {
            // The slider value is truncated, so 4.7 gives a size of 4.
            DrawSize = (int)value;
            OnDrawSizeChanged?.Invoke((int)value);
        }

        public void SelectColor(Color color)
        {
            DrawColor = color;
            OnColorChanged?.Invoke(color);
        }

        public void EyeDropColor(Color color)
        {
            // The picked colour is made opaque, set on the picker and stored, then announced as in
            // SelectColor.
            color.a = 1;
            picker.CurrentColor = color;
            // The picked colour is added to the presets only when the preset list is a fixed size
            // array; it is replaced with a longer copy since it cannot grow in place.
            if (picker.Setup.DefaultPresetColors.IsFixedSize)
            {
                System.Collections.Generic.List<Color> l = picker.Setup.DefaultPresetColors.ToList();
                l.Add(color);
                picker.Setup.DefaultPresetColors = l.ToArray();
            }
            DrawColor = color;

            OnColorChanged?.Invoke(color);
        }

        public void SelectSensibilty(float value)
        {
            // The value is clamped to the range 0 to 1 before it is stored and announced, so 1.3
            // becomes 1.
            WandSensibility = Mathf.Clamp01(value);
            OnSensibilityChanged?.Invoke(WandSensibility);
        }
        #endregion
    }
}
