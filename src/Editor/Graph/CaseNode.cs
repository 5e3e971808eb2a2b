/*
 * Represents one leaf rectangle in a page layout tree. Each leaf owns a Face, whose Up, Bottom,
 * Left and Right segments hold its corner vertices, and a Guid that identifies it. Splitting puts
 * a new SplitNode in the leaf's slot, keeps the leaf as that node's first child and adds a new
 * leaf for each further face from Face.NSplitH or Face.NSplitV. Edge moves come in from the tree
 * through UpdateLeft, UpdateRight and Offset. The Replace methods let a neighbour take over corner
 * vertices after a deletion, and Delete hands the geometry work to the parent's Remove.
 */
namespace PELVOTIX.Editor.Graph
{
    using Disposition;

    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using PELVOTIX.Navigation;
    using PELVOTIX.Serialization;
    [System.Serializable]
    public class CaseNode : GraphNode
    {
        /// <summary>
        /// Each constructor assigns a fresh Guid, so two leaves built from the same Face still
        /// differ; FindCaseById matches on it and the ordered-case lists report it.
        /// </summary>
        public Guid caseId;
        public CaseNode(Face f)
        {
            this.face = f;
            caseId = System.Guid.NewGuid();
        }
        /// <summary>
        /// Stores the parent directly without touching depth; HandleSplit calls SetParent
        /// afterwards so that depth is derived from the parent.
        /// </summary>
        public CaseNode(Face f, GraphNode parent)
        {
            this.face = f;
            this.parent = parent;
            caseId = System.Guid.NewGuid();
        }
        /// <summary>
        /// The orientation argument goes to the SplitNode constructor, but the initializer then
        /// sets the orientation field to this leaf's own orientation; the face is a new Face built
        /// from this leaf's face, and the label is copied.
        /// </summary>
        private SplitNode InitSplitNode(int n, Handle.HandleType orientation)
        {
            return new SplitNode(n, orientation)
            {
                orientation = this.orientation,
                face = new Face(this.face),
                label = this.label,
            };
        }

        public List<CaseNode> SplitH(int n)
        {
            // A leaf at depth 1 with no siblings is the only child of the root-level node; that
            // parent's orientation and splitType are both set to VERTICAL before the split.
            if (this.depth == 1 && this.parent.children.Count == 1)
            {
                SplitNode parent = this.parent as SplitNode;
                parent.orientation = Handle.HandleType.VERTICAL;
                parent.splitType = Handle.HandleType.VERTICAL;
            }
            SplitNode initSplit = InitSplitNode(n, Handle.HandleType.HORIZONTAL);
            // HandleSplit turns every returned face except the first into a new leaf.
            var divFaces = Face.NSplitH(this.face, n);
            return HandleSplit(initSplit, divFaces);
        }

        public List<CaseNode> SplitV(int n)
        {
            // Same single-child step as SplitH, also setting VERTICAL.
            if (this.depth == 1 && this.parent.children.Count == 1)
            {
                SplitNode parent = this.parent as SplitNode;
                parent.orientation = Handle.HandleType.VERTICAL;
                parent.splitType = Handle.HandleType.VERTICAL;
            }
            SplitNode initSplit = InitSplitNode(n, Handle.HandleType.VERTICAL);
            var divFaces = Face.NSplitV(this.face, n);
            return HandleSplit(initSplit, divFaces);
        }

        /// <summary>
        /// Order matters here: Replace gives splitNode its parent, depth and this leaf's
        /// orientation first, so SetParent on this leaf then yields the old depth plus one.
        /// Example: three faces at depth 1 give a SplitNode at depth 1 whose children are this leaf
        /// and two new leaves, all at depth 2, and only the two new leaves are returned.
        /// </summary>
        private List<CaseNode> HandleSplit(SplitNode splitNode, Face[] faces)
        {
            this.parent.Replace(this, splitNode);
            splitNode.children = new List<GraphNode>();
            splitNode.children.Add(this);
            this.SetParent(splitNode);
            List<CaseNode> newNodes = new List<CaseNode>();
            // Children take the split node's splitType as orientation; Remove later reads it to
            // decide whether siblings sit side by side (HORIZONTAL, Left/Right edges) or stacked
            // (Up/Bottom edges).
            this.orientation = splitNode.splitType;
            // construct all new childrens from split faces
            for (int i = 1; i < faces.Length; i++)
            {
                // The loop starts at index 1 because the first slot belongs to this leaf, which
                // keeps its own Face object, so faces[0] is not used here.
                CaseNode newNode = new CaseNode(faces[i], splitNode);
                // The constructor already stored the parent; SetParent is the call that sets
                // depth.
                newNode.SetParent(splitNode);
                newNode.orientation = splitNode.splitType;
                newNodes.Add(newNode);
                splitNode.children.Add(newNode);
            }
            // Rebalance is called only once every child is in place.
            splitNode.Rebalance();
            return newNodes;
        }

        public override void Delete()
        {
            // Merging with neighbours is the default. Shifting happens only for a vertical panel
            // directly under the root of an infinite scroller project.
            if (this.parent != null)
            {
                // Remove still reads this node's parent on the shifting path through NotifyOffset,
                // so the parent link is cleared only afterwards. The project checks are
                // null-guarded, so with no active project the call merges.
                this.parent.Remove(this, !(ProjectManager.Instance != null 
                && ProjectManager.Instance.activeComicProject != null 
                && ProjectManager.Instance.activeComicProject.format == ComicData.Format.INFINITE_SCROLLER 
                && depth == 1 
                && orientation == Handle.HandleType.VERTICAL));

                this.parent = null;
            }
            this.children.Clear();
        }

        public override NodeType GetNodeType()
        {
            return NodeType.CASE_NODE;
        }

        /// <summary>
        /// Moves the top edge (VERTICAL) or the left edge (otherwise) to V1's coordinate. With
        /// keepRatio the new coordinate is V2 + (V1 - V2) * rRatio. For example, V2.y = 0, V1.y =
        /// 10 and rRatio = 0.5 give 5. The opposite edge then uses lRatio.
        /// </summary>
        public override void UpdateLeft(Vertice V1, Vertice V2, Handle.HandleType type, bool keepRatio = false)
        {
            if (type == Handle.HandleType.VERTICAL)
            {
                var pos = face.Up.V1.Position;
                var curPos = face.Up.V2.Position;
                var height = V1.Position.y;
                if (keepRatio){
                    height = V2.Position.y + (height - V2.Position.y) * this.rRatio;
                }
                face.Up.V1.Position = new Vector3(pos.x, height, pos.z);
                face.Up.V2.Position = new Vector3(curPos.x, height, curPos.z);
                // The opposite edge uses lRatio with the same V1 and V2. With the defaults lRatio
                // 0 and rRatio 1, the top edge goes to V1.y and the bottom edge to V2.y.
                if(keepRatio){
                    pos = face.Bottom.V1.Position;
                    curPos = face.Bottom.V2.Position;
                    height = V1.Position.y;
                    height = V2.Position.y + (height - V2.Position.y) * this.lRatio;
                    face.Bottom.V1.Position = new Vector3(pos.x, height, pos.z);
                    face.Bottom.V2.Position = new Vector3(curPos.x, height, curPos.z);
                }
            }
            else
            {
                var pos = face.Left.V1.Position;
                var curPos = face.Left.V2.Position;
                var width = V1.Position.x;
                if (keepRatio)
                {
                    width = V2.Position.x + (width - V2.Position.x) * this.rRatio;
                }
                face.Left.V1.Position = new Vector3(width, pos.y, pos.z);
                face.Left.V2.Position = new Vector3(width, curPos.y, curPos.z);
                if (keepRatio)
                {
                    pos = face.Right.V1.Position;
                    curPos = face.Right.V2.Position;
                    width = V1.Position.x;
                    width = V2.Position.x + (width - V2.Position.x) * this.lRatio;
                    face.Right.V1.Position = new Vector3(width, pos.y, pos.z);
                    face.Right.V2.Position = new Vector3(width, curPos.y, curPos.z);
                }
            }
        }

        /// <summary>
        /// Mirror of UpdateLeft: the bottom edge (VERTICAL) or the right edge moves to V1's
        /// coordinate, blended with rRatio under keepRatio, and then the opposite edge is set with
        /// lRatio. Example: V2.x = 0, V1.x = 20, rRatio 0.75 and lRatio 0.25 put the right edge at
        /// 15 and the left edge at 5.
        /// </summary>
        public override void UpdateRight(Vertice V1, Vertice V2, Handle.HandleType type, bool keepRatio = false)
        {
            if (type == Handle.HandleType.VERTICAL)
            {
                var pos = face.Bottom.V1.Position;
                var curPos = face.Bottom.V2.Position;
                var height = V1.Position.y;
                if (keepRatio){
                    height = V2.Position.y + (height - V2.Position.y) * this.rRatio;
                }
                face.Bottom.V1.Position = new Vector3(pos.x, height, pos.z);
                face.Bottom.V2.Position = new Vector3(curPos.x, height, curPos.z);
                if(keepRatio){
                    pos = face.Up.V1.Position;
                    curPos = face.Up.V2.Position;
                    height = V1.Position.y;
                    height = V2.Position.y + (height - V2.Position.y) * this.lRatio;
                    face.Up.V1.Position = new Vector3(pos.x, height, pos.z);
                    face.Up.V2.Position = new Vector3(curPos.x, height, curPos.z);
                }
            }
            else
            {
                var pos = face.Right.V1.Position;
                var curPos = face.Right.V2.Position;
                var width = V1.Position.x;
                if (keepRatio)
                {
                    width = V2.Position.x + (width - V2.Position.x) * this.rRatio;
                }
                face.Right.V1.Position = new Vector3(width, pos.y, pos.z);
                face.Right.V2.Position = new Vector3(width, curPos.y, curPos.z);
                if (keepRatio)
                {
                    pos = face.Left.V1.Position;
                    curPos = face.Left.V2.Position;
                    width = V1.Position.x;
                    if (keepRatio)
                    {
                        width = V2.Position.x + (width - V2.Position.x) * this.lRatio;
                    }
                    face.Left.V1.Position = new Vector3(width, pos.y, pos.z);
                    face.Left.V2.Position = new Vector3(width, curPos.y, curPos.z);
                }
            }
        }
        /// <summary>
        /// A handle that is not HORIZONTAL subscribes to the right segment; a HORIZONTAL one
        /// subscribes to the bottom segment.
        /// </summary>
        public override void UpdateRight(Handle h)
        {
            if (h.Type != Handle.HandleType.HORIZONTAL)
            {
                face.Right.Subscribe(h);
            }
            else
            {
                face.Bottom.Subscribe(h);
            }
        }

        /// <summary>
        /// A handle that is not HORIZONTAL subscribes to the left segment; a HORIZONTAL one
        /// subscribes to the top segment.
        /// </summary>
        public override void UpdateLeft(Handle h)
        {
            if (h.Type != Handle.HandleType.HORIZONTAL)
            {
                face.Left.Subscribe(h);
            }
            else
            {
                face.Up.Subscribe(h);
            }
        }

        /// <summary>
        /// Increments i and returns it, so a caller can number leaves in sequence. Example: i = 0,
        /// k = 2, orientation HORIZONTAL and parent label "root" give "V :2-1 Parent : root" and
        /// return 1.
        /// </summary>
        public override int DrawLabel(int i, int k)
        {
            i++;
            // Reads parent.label, so the leaf must have a parent when labelled.
            this.label = (this.orientation == Handle.HandleType.HORIZONTAL ? "V" : "H") + " :" + k.ToString() + "-" + i.ToString() + " Parent : " + parent.label;
            return i;
        }

        public override void ClearHandles()
        {
        }
        public override void DrawHandles()
        {
        }
        /// <summary>
        /// The corner getters take Up and Bottom as running left to right (V1 left, V2 right) and
        /// Left and Right as running top to bottom, which matches the Replace methods below.
        /// </summary>
        public override Vertice GetTopRight()
        {
            return face.Up.V2;
        }

        public override Vertice GetBottomRight()
        {
            return face.Bottom.V2;
        }

        public override Vertice GetTopLeft()
        {
            return face.Up.V1;
        }

        public override Vertice GetBottomLeft()
        {
            return face.Bottom.V1;
        }

        /// <summary>
        /// Each Replace method writes one vertex into both segments that meet at that corner.
        /// Remove uses them to attach a neighbour to the removed node's vertices.
        /// </summary>
        public override void ReplaceTopLeft(Vertice v)
        {
            face.Up.V1 = v;
            face.Left.V1 = v;
        }

        public override void ReplaceTopRight(Vertice v)
        {
            face.Up.V2 = v;
            face.Right.V1 = v;
        }

        public override void ReplaceBottomLeft(Vertice v)
        {
            face.Bottom.V1 = v;
            face.Left.V2 = v;
        }

        public override void ReplaceBottomRight(Vertice v)
        {
            face.Bottom.V2 = v;
            face.Right.V2 = v;
        }

        /// <summary>
        /// Stores the ratios only and ignores type; UpdateLeft and UpdateRight read them when
        /// keepRatio is true.
        /// </summary>
        public override void InitLeftRatios(float leftratio, float rightRatio, Handle.HandleType type)
        {
            this.lRatio = leftratio;
            this.rRatio = rightRatio;
        }
        public override void InitRightRatios(float leftratio, float rightRatio, Handle.HandleType type)
        {
            this.lRatio = leftratio;
            this.rRatio = rightRatio;
        }
        /// <summary>
        /// Leaf end of the lookup that PageGraph.FindCaseById starts at the root: a matching id
        /// returns this node, and any other id returns null.
        /// </summary>
        public override CaseNode FindCaseById(Guid id)
        {
            if (caseId == id) 
            { 
                return this; 
            } 
            return null;
        }

        /// <summary>
        /// Moves only the bottom edge (VERTICAL) or the right edge to the offset bottom-right
        /// corner. The top (or left) edge is levelled first if its ends drifted apart.
        /// </summary>
        public override void Offset(Vector3 offset, Handle.HandleType type)
        {
            Vector3 prev1, prev2;
            // Computed before any edge moves, so it uses the old bottom-right corner. Example:
            // bottom-right at (10, -20) with offset (0, -5) puts the bottom edge at y = -25 in the
            // VERTICAL case.
            Vector3 newBottom = GetBottomRight().Position + offset;
            if (type == Handle.HandleType.VERTICAL)
            {
                var top1 = face.up.V1.Position;
                var top2 = face.up.V2.Position;
                // Levels the top edge to V1's height by moving only V2.
                if (top1.y != top2.y)
                {
                    face.up.V2.Position = new Vector3(top2.x, top1.y, top2.z);
                }
                prev1 = face.bottom.V1.Position;
                prev2 = face.bottom.V2.Position;
                face.bottom.V1.Position = new Vector3(prev1.x, newBottom.y, prev1.z);
                face.bottom.V2.Position = new Vector3(prev2.x, newBottom.y, prev2.z);

                return;
            }
            var left1 = face.left.V1.Position;
            var left2 = face.left.V2.Position;
            // Aligns the left edge to V1's x by moving only V2.
            if (left1.x != left2.x)
            {
                face.left.V2.Position = new Vector3(left1.x, left2.y, left2.z);
            }
            prev1 = face.right.V1.Position;
            prev2 = face.right.V2.Position;
            face.right.V1.Position = new Vector3(newBottom.x, prev1.y, prev1.z);
            face.right.V2.Position = new Vector3(newBottom.x, prev2.y, prev2.z);
            return;
        }

        /// <summary>
        /// A leaf contributes only its own id, so both orderings are the same single-element list.
        /// </summary>
        public override List<Guid> GetOrderedCase()
        {
            List<Guid> ret = new List<Guid>();
            ret.Add(caseId);
            return ret;
        }

        public override List<Guid> GetRightOrderedCase()
        {
            List<Guid> ret = new List<Guid>();
            ret.Add(caseId);
            return ret;
        }
    }
}
