/*
 * Holds the editor's focus in three slots (current page, current case and current item) behind a
 * static Instance. FocusItem fills the slots from the interfaces the focused object implements,
 * then raises OnTextSelected and OnFocusChanged. Get<T> and the getters let other code read the
 * focus.
 */
using UnityEngine;
using PELVOTIX.Editor.Interfaces;
namespace PELVOTIX.Editor.Global
{
    public class EditorManager : MonoBehaviour
    {
        public enum EditorMode
        {
            OVERVIEW,PAGE,PAINT
        }

        public float Zoom { get => zoom; set => zoom = value; }

        private IPageItem currentPage;
        public IPageItem CurrentPage => currentPage;
        private ICaseItem currentCase;
        private IDefaultItem currentItem;

        private IAssetItem currentAsset;
        public static EditorManager Instance;

        public delegate void TextItemEvent(ITextItem asset);
        public static event TextItemEvent OnTextSelected;

        public static event FocusChange OnFocusChanged;
        public delegate void FocusChange();

        private float zoom = 1F;
        public void LooseFocus(){
            currentItem = null;
            currentCase = null;
            currentPage = null;
        }

        public void FocusItem(IDefaultItem it)
        {
            // The page and case slots change only when the item implements that interface, so
            // focusing an item that is neither keeps the last page and case.
            if (it is IPageItem){ currentPage = it as IPageItem; }
            if (it is ICaseItem){ currentCase = it as ICaseItem;}
            currentItem = it;
            
            // A null focus falls back to the current page, which is also null after LooseFocus.
            if (it == null){ currentItem = currentPage; }
            // OnTextSelected is raised only when something subscribes.
            if (currentItem is ITextItem){ OnTextSelected?.Invoke(currentItem as ITextItem); }
        
            OnFocusChanged?.Invoke();
        }

        public T Get<T>()
        {
            
            // Returns default, which is null for interface types, when neither the item nor, on
            // mobile, the case is a T.
            if (currentItem is T){ return (T)currentItem; }
            if (GameManager.IsMobileVersion){
                if (currentCase is T){ return (T)(object)currentCase; }
            }

            return default;
        }

        private void Awake()
        {
            if (Instance != null)
            {
                // Only this duplicate component is destroyed, not its game object.
                Destroy(this);
                return;
            }
            Instance = this;
        }

        public IDefaultItem GetCurrentObject()
        {
            return this.currentItem;
        }

        public ICaseItem GetCurrentCase()
        {
            return this.currentCase;
        }
    }
}
