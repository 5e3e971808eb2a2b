// Stand-in for Unity's UnityEngine.UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text, Mask, RectMask2D), written from what src/ calls.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        // Every graphic made, for the raycast (Unity keeps a registry per canvas); destroyed ones are dropped.
        private static readonly List<Graphic> all = new List<Graphic>();

        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        [SerializeField] private Material m_Material;

        /// <summary>
        /// Registers at construction, before any enable; Unity registers a graphic with its canvas
        /// only in OnEnable and unregisters it in OnDisable, which this stub does not do.
        /// </summary>
        protected Graphic()
        {
            Register();
        }

        protected virtual void OnEnable() => Register();

        private void Register()
        {
            if (!all.Contains(this))
            {
                all.Add(this);
            }
        }

        internal static Graphic[] Registered()
        {
            all.RemoveAll(g => g == null);
            return all.ToArray();
        }

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public virtual Material material
        {
            // Gives null when no material is set, whereas Unity falls back to the graphic's
            // defaultMaterial.
            get => m_Material;
            set => m_Material = value;
        }

        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private bool m_FillClockwise = true;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private bool m_UseSpriteMesh;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Type type
        {
            get => m_Type;
            set => m_Type = value;
        }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        public bool fillClockwise
        {
            get => m_FillClockwise;
            set => m_FillClockwise = value;
        }

        public bool preserveAspect
        {
            get => m_PreserveAspect;
            set => m_PreserveAspect = value;
        }

        public bool useSpriteMesh
        {
            get => m_UseSpriteMesh;
            set => m_UseSpriteMesh = value;
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get => m_Texture;
            set => m_Texture = value;
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private Font m_Font;

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        public Font font
        {
            get => m_Font;
            set => m_Font = value;
        }
    }

    // Masks only clip raycasts here (nothing is drawn): a point outside the mask's rect misses its children.
    public class Mask : UIBehaviour
    {
    }

    public class RectMask2D : UIBehaviour
    {
    }
}
