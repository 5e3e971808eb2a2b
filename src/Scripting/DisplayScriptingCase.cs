/*
 * Editable row for one frame of a script: it shows the frame number and description and hands the
 * frame's bubbles to its DisplayScriptingBubbleManager. Hydrate(FrameScript) binds the row to that
 * object. Retrieve writes the manager's current bubble list back into the frame before returning
 * it.
 */
using PELVOTIX.Editor;
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Serialization.Script;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Scripting {
    public class DisplayScriptingCase : MonoBehaviour {

        [SerializeField]
        private DisplayScriptingBubbleManager bubbleManager;
        [SerializeField]
        private Text label;
        [SerializeField]
        private InputField description;
        private FrameScript frameData;
        private Action<DisplayScriptingCase> OnDelete;

        private void Awake() {

        }

        public void OnUpdateText(string text) {
            frameData.description = text;
        }

        public void OnUpdateId(int id) {
            label.text = GameManager.Instance.GetTextForKey("CP_frame") + " " + id.ToString() + " :";
            frameData.number = id;
        }

        public void Delete() {
            OnDelete(this);
        }

        public void SetDeleteCallback(Action<DisplayScriptingCase> callback) {
            OnDelete = callback;
        }


        /// <summary>
        /// Starts a fresh frame but neither hydrates the bubble manager nor sets the description
        /// field.
        /// </summary>
        public void Hydrate(int id, string text) {
            frameData = new FrameScript();
            OnUpdateId(id);
            frameData.description = text;
        }

        public void Hydrate(FrameScript fs) {
            frameData = fs;
            OnUpdateId(fs.number);
            bubbleManager.Hydrate(frameData.bubbleScripts);
            description.text = fs.description;
        }

        public FrameScript Retrieve() {
            frameData.bubbleScripts = bubbleManager.Retrieve();
            return frameData;
        }
    }
}
