/*
 * An editor block for one frame: a numbered label, a description field and a nested
 * ScriptingBubbleManager, all writing into a bound FrameScript. Its manager sets the delete
 * callback, and Delete hands this case back through it.
 */
using PELVOTIX.Serialization.Script;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Scripting
{
    public class ScriptingCase : MonoBehaviour
    {
        [SerializeField]
        private ScriptingBubbleManager bubbleManager;
        [SerializeField]
        private Text label;
        [SerializeField]
        private InputField description;

        private FrameScript frameData;

        private System.Action<ScriptingCase> OnDelete;

        void Awake() { }

        public void OnUpdateText( string text)
        {
            frameData.description = text;
        }

        public void OnUpdateId(int id)
        {
            label.text = GameManager.Instance.GetTextForKey("CP_frame") + " " + id.ToString() + " :";
            frameData.number = id;
        }
        public void Delete()
        {
            OnDelete.Invoke(this);
        }

        public void SetDeleteCallback(System.Action<ScriptingCase> callback)
        {
            OnDelete = callback;
        }

        /// <summary>
        /// Binds a fresh FrameScript with no bubble list, and leaves the bubble manager and the
        /// description field untouched.
        /// </summary>
        public void Hydrate(int id, string text)
        {
            frameData = new FrameScript();
            OnUpdateId(id);
            frameData.description = text;
        }

        

        public void Hydrate(FrameScript fs)
        {
            frameData = fs;
            OnUpdateId(fs.number);
            // The bubble rows are rebuilt before the description field is filled.
            bubbleManager.Hydrate(frameData.bubbleScripts);
            description.text = fs.description;
        }


        public FrameScript Retrieve()
        {
            // Replaces the frame's bubble list with one rebuilt from the bubble rows, in row
            // order.
            frameData.bubbleScripts = bubbleManager.Retrieve();
            return frameData;
        }
    }
}
