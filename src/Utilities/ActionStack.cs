/*
 * Keeps an undo/redo history for the page editor by saving a binary snapshot of the whole page
 * into a ring of numbered files in a temporary folder after each change, then reloading one of
 * those files on Undo or Redo. Push records an entry, moves the ring index, drops the redo history
 * and writes the snapshot. Undo and Redo move one entry between the two stacks and reload the file
 * whose slot GetIndex derives from curr and the redo count. The stored delegates are only kept on
 * the stacks; the page is restored from the files. Every static member goes through Instance, so
 * Awake must have run before any call.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using PELVOTIX.Editor.Disposition;

namespace PELVOTIX.Utilities
{
    public class ActionStack : MonoBehaviour
    {

        /// <summary>
        /// One history entry: Undo reverts a change and Redo applies it again.
        /// </summary>
        public struct Work<E,F>
        {
            public E Undo;
            public F Redo;
        }

        Stack<Work<Action, Action>> undos;
        Stack<Work<Action, Action>> redos;
        /// <summary>
        /// curr is the ring slot of the newest snapshot, counting from 0 to maxAction - 1.
        /// </summary>
        int curr = 0,min = 0;
        /// <summary>
        /// Size of the ring: snapshot files are named 0 to maxAction - 1 and overwritten in turn.
        /// </summary>
        int maxAction = 10;
        string path;

        static ActionStack Instance;
        void Awake()
        {
            if (Instance != null)
            {
                // Only the duplicate component is removed; its GameObject stays.
                DestroyImmediate(this);
                return;
            }
            Instance = this;
            
            undos = new Stack<Work<Action, Action>>();
            redos = new Stack<Work<Action, Action>>();
            path = Path.Combine(GameManager.RootPath, "PELVOTIXProjects", "TMP");
            if(!Directory.Exists(path)) 
            {
                Directory.CreateDirectory(path);
            }
        }

        public static void Push(Action work = null, Action cancel = null, bool notifyChanged = true)
        {
            Work<Action,Action> w; w.Undo = cancel; w.Redo = work;
            // Once the undo stack holds maxAction entries, no further entry is added, but curr
            // still advances and the snapshot is still written below.
            if (Instance.undos.Count < Instance.maxAction)
            {
                Instance.undos.Push(w);
            }
            // Iterate runs before the redo stack is cleared, so the new slot follows the page
            // being shown. For example, with curr 3 and two redo entries the shown page is slot 1,
            // so the new snapshot goes to slot 2 and slots after it are treated as discarded.
            Instance.Iterate();
            Instance.redos.Clear();
            PELVOTIX.Serialization.SerialisationManager.SaveBinary<PELVOTIX.Serialization.PageData>(Path.Combine(Instance.path,Instance.curr.ToString()+".pelvotix"),PageEditor.instance.PageRenderer.GetPageData());
            if(notifyChanged)
            {
                PageEditor.instance.NotifyChanged();
            }
        }

        void Iterate()
        {
            // The ring moves one slot past the shown page and wraps: with maxAction 10, slot 9 is
            // followed by slot 0.
            curr = (Instance.GetIndex() + 1) % maxAction;  
            min = curr;
        }
        
        void DeIterate()
        {
            curr = (curr + maxAction - 1) % maxAction;  
        }

        int GetIndex()
        {
            // Steps back from curr by the redo count and wraps into 0 to maxAction - 1. For
            // example, with curr 4 and one redo entry the result is (4 + 10 - 1) % 10 = 3.
            return ((curr + maxAction - redos.Count)%maxAction+ maxAction)% maxAction;
        }

        public static void Undo()
        {
            // More than one entry is required, so the first entry always stays on the undo stack.
            if( Instance.undos.Count > 1 )
            { 
                // Moving the entry to redos first makes GetIndex point one slot further back, at
                // the snapshot to restore.
                Instance.redos.Push(Instance.undos.Pop());
                int r = Instance.GetIndex();
                PELVOTIX.Serialization.PageData pageData;
                PELVOTIX.Serialization.SerialisationManager.LoadBinary<PELVOTIX.Serialization.PageData>(Path.Combine(Instance.path,r.ToString()+".pelvotix"),out pageData);
                PageEditor.instance.PageRenderer.Hydrate(pageData,true);
            }
        }


        public static void Redo()
        {
            if( Instance.redos.Count > 0 )
            { 
                // Moving the entry back onto undos makes GetIndex point one slot forward again.
                Instance.undos.Push(Instance.redos.Pop());
                int r = Instance.GetIndex();
                PELVOTIX.Serialization.PageData pageData;
                PELVOTIX.Serialization.SerialisationManager.LoadBinary<PELVOTIX.Serialization.PageData>(Path.Combine(Instance.path,r.ToString()+".pelvotix"),out pageData);
                PageEditor.instance.PageRenderer.Hydrate(pageData,true);
            }
        }

        public static void Clear()
        {

            // The null check lets this run before any instance exists; curr and the snapshot files
            // are left as they are.
            if( Instance != null)
            { 
                Instance.redos.Clear();
                Instance.undos.Clear();
            }
        }
    }
}
