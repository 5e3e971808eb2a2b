/*
 * Binds UI elements to the page editor through two StateElement subclasses: EditorElement follows
 * the editor style and EditorModeElement follows the editor state. Each Subscribe hooks
 * HandleStepChanged to a static PageEditor event. When no PageEditor instance exists, Subscribe
 * and UnSubscribe do nothing.
 */
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Navigation;
using UnityEngine;
namespace PELVOTIX.Editor.Disposition{

    public class EditorElement : StateElement<PageEditor.EditorStyle>
    {
        public override void Subscribe()
        {
            if (PageEditor.instance != null)
            {
                PageEditor.OnEditorStyleChanged += HandleStepChanged;
                // The current style is applied at once so the element is correct before any change
                // event fires.
                HandleStepChanged(PageEditor.instance.CurrentStyle);
            }
        }

        public override void UnSubscribe()
        {
            if (PageEditor.instance != null)
                PageEditor.OnEditorStyleChanged -= HandleStepChanged;
        }

    }
    public class EditorModeElement : StateElement<PageEditor.EditorState>
    {
        public override void Subscribe()
        {
            if (PageEditor.instance != null)
            {
                PageEditor.OnNewEditorState += HandleStepChanged;
                // The current state is applied at once for the same reason as the style above.
                HandleStepChanged(PageEditor.instance.CurrentState);
            }
        }

        public override void UnSubscribe()
        {
            if (PageEditor.instance != null)
                PageEditor.OnNewEditorState -= HandleStepChanged;
        }

    }
}
