/*
 * Abstract base for a UI panel. When it wakes it caches its RectTransform, a ProceduralImage found
 * on itself or below it, and its own Image. Callers then use it to change the serialized
 * background and border. Subclasses supply the content rect that border changes inset, and report
 * which CaseType they are.
 */
using UnityEngine;
using UnityEngine.UI.ProceduralImage;
using UnityEngine.UI;
using System;
using PELVOTIX.Navigation;
namespace PELVOTIX.Editor.Global
{
    public abstract class Case : MonoBehaviour
    {
        public Guid id;
        public System.Guid backgroundImageId = Guid.Empty;
        protected RectTransform rect;
        public abstract RectTransform ContentRect();
        public RectTransform Rect { get { return this.rect; } }

        [Header("Editor settings :")]
        [SerializeField] protected ProceduralImage border;
        [SerializeField] protected Image background;
        protected ProceduralImage outline;
        protected Image selectionBackground;

        /// <summary>
        /// Subclasses that override Awake must call this base, or rect, outline and
        /// selectionBackground stay null. GetComponentInChildren checks this object before its
        /// children.
        /// </summary>
        protected virtual void Awake(){
            this.rect = GetComponent<RectTransform>();
            this.outline = GetComponentInChildren<ProceduralImage>();
            this.selectionBackground = GetComponent<Image>();
        }

        public void SetBackgroundColor(Color c){
            background.color = c;
        }
        public void SetBackgroundImage(Guid imageId){
            // The sprite uses the full texture size, with a centred pivot.
            Texture2D tex = AssetManager.instance.GetLocalAssetTexture(imageId);
            background.sprite = Sprite.Create(tex, new UnityEngine.Rect(0, 0, tex.width, tex.height),new Vector2(0.5f, 0.5f));;
            // White removes any tint left by SetBackgroundColor, so the sprite shows in its own
            // colours.
            background.color = Color.white;
        }


        public enum CaseType{
            WAFFLE,STRIP,INFINITE
        }

        public void SetBorderWidth(int w){
            // Any non-zero width insets the content rect by one unit on each side, whatever w is.
            // For example, w = 4 gives offsetMin (1,1) and offsetMax (-1,-1), while w = 0 restores
            // zero offsets and hides the border.
            Vector2 v = (w==0) ? Vector2.zero : Vector2.one;
            ContentRect().offsetMax = -v;
            ContentRect().offsetMin =  v;

            border.gameObject.SetActive(w != 0);
            border.BorderWidth = w;
        }
        public void SetBorderColor(Color c){ border.color = c; }
        public Color GetBorderColor(){ return border.color; }

        public abstract CaseType GetCaseType();
    }
}
