/*
 * Turns keyboard shortcuts into named actions and routes each one to the most recently registered
 * handler. Each action has its own stack of callbacks: Subscribe pushes, UnSubscribe pops the top,
 * and CallAction invokes only the top without removing it. A newly subscribed handler therefore
 * takes over an action, and the previous handler gets it back once the new one unsubscribes.
 * Update polls the keys every frame and calls CallAction for each shortcut pressed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PELVOTIX
{
    public class InputManager : MonoBehaviour
    {
        public static InputManager Instance;
        public delegate void ActionTriggerEvent(InputAction action);
        public static ActionTriggerEvent OnActionTrigger;
        public enum InputAction
        {
            Confirm,
            Abort,
            Save,
            Undo,
            Redo,
            Delete,
            MoveUp,
            MoveDown,
            MoveLeft,
            MoveRight,
            ZoomIn,
            ZoomOut,
            Copy,
            Paste
        }
        
        /// <summary>
        /// One stack per InputAction. They are null until Start runs, and Subscribe skips a null
        /// stack, so registrations made before then are dropped.
        /// </summary>
        public Stack<Action> ConfirmStack;
        public Stack<Action> AbortStack;
        public Stack<Action> SaveStack;
        public Stack<Action> UndoStack;
        public Stack<Action> RedoStack;
        public Stack<Action> DeleteStack;
        public Stack<Action> MoveUpStack;
        public Stack<Action> MoveDownStack;
        public Stack<Action> MoveLeftStack;
        public Stack<Action> MoveRightStack;
        public Stack<Action> ZoomInStack;
        public Stack<Action> ZoomOutStack;
        public Stack<Action> CopyStack;
        public Stack<Action> PasteStack;

        /// <summary>
        /// A later copy removes only its component; the static Subscribe and UnSubscribe act on the
        /// first instance.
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

        // Use this for initialization
        void Start()
        {
            ConfirmStack = new Stack<Action>();
            AbortStack = new Stack<Action>();
            SaveStack = new Stack<Action>();
            UndoStack = new Stack<Action>();
            RedoStack = new Stack<Action>();
            DeleteStack = new Stack<Action>();
            MoveUpStack = new Stack<Action>();
            MoveDownStack = new Stack<Action>();
            MoveLeftStack = new Stack<Action>();
            MoveRightStack = new Stack<Action>();
            ZoomInStack = new Stack<Action>();
            ZoomOutStack = new Stack<Action>();
            CopyStack = new Stack<Action>();
            PasteStack = new Stack<Action>();
        }

        // Update is called once per frame
        void Update()
        {
            // Return and Escape are exclusive within one frame, with Return taking precedence.
            if (Input.GetKeyDown(KeyCode.Return))
            {
                CallAction(InputAction.Confirm);
            }
            else if (Input.GetKeyDown(KeyCode.Escape))
            {
                CallAction(InputAction.Abort);
            }

            // Control-S is checked on its own, so it can fire in the same frame as the other
            // shortcuts.
            if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && Input.GetKeyDown(KeyCode.S))
            {
                CallAction(InputAction.Save);
            }

            // Either Control key counts; if Z and Y go down in the same frame, only Undo fires.
            if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && Input.GetKeyDown(KeyCode.Z))
            {
                CallAction(InputAction.Undo);
            }
            else if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && Input.GetKeyDown(KeyCode.Y))
            {
                CallAction(InputAction.Redo);
            }

            if (Input.GetKeyDown(KeyCode.Delete))
            {
                CallAction(InputAction.Delete);
            }

            // Only one arrow fires per frame, checked in the order Up, Down, Left, Right.
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                CallAction(InputAction.MoveUp);
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                CallAction(InputAction.MoveDown);
            }
            else if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                CallAction(InputAction.MoveLeft);
            }
            else if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                CallAction(InputAction.MoveRight);
            }
            // ZoomIn and ZoomOut have no key here and fire only through a direct CallAction call.
            if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && Input.GetKeyDown(KeyCode.C))
            {
                CallAction(InputAction.Copy);
            }
            else if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && Input.GetKeyDown(KeyCode.V))
            {
                CallAction(InputAction.Paste);
            }
        }

        public static void Subscribe(Action callback, InputAction actionType)
        {
            Stack<Action> stack = Instance.GetStack(actionType);
            if (stack != null)
                stack.Push(callback);
        }

        /// <summary>
        /// Pops the top callback whatever it is, so callers must unsubscribe in reverse order of
        /// subscribing: if A and then B subscribe to Abort, the first UnSubscribe removes B. An
        /// empty stack is left as it is.
        /// </summary>
        public static void UnSubscribe(InputAction actionType)
        {
            Stack<Action> stack = Instance.GetStack(actionType);
            if (stack != null && stack.Count > 0)
                stack.Pop();
        }

        /// <summary>
        /// Maps an action to its stack; a value outside the enum gives null.
        /// </summary>
        private Stack<Action> GetStack(InputAction actionType)
        {
            switch (actionType)
            {
                case InputAction.Confirm:
                    return ConfirmStack;
                case InputAction.Abort:
                    return AbortStack;
                case InputAction.Save:
                    return SaveStack;
                case InputAction.Undo:
                    return UndoStack;
                case InputAction.Redo:
                    return RedoStack;
                case InputAction.MoveUp:
                    return MoveUpStack;
                case InputAction.MoveDown:
                    return MoveDownStack;
                case InputAction.MoveLeft:
                    return MoveLeftStack;
                case InputAction.MoveRight:
                    return MoveRightStack;
                case InputAction.Delete:
                    return DeleteStack;
                case InputAction.ZoomIn:
                    return ZoomInStack;
                case InputAction.ZoomOut:
                    return ZoomOutStack;
                case InputAction.Copy:
                    return CopyStack;
                case InputAction.Paste:
                    return PasteStack;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Invokes the top callback and keeps it on the stack, so repeated presses reach the same
        /// handler; an empty stack does nothing.
        /// </summary>
        public void CallAction(InputAction actionType)
        {
            Stack<Action> stack = GetStack(actionType);
            if (stack.Count > 0)
                stack.Peek().Invoke();
        }

    }
}
