/*
 * Defines the shared shape of the page layout tree. Each node carries a Face, a child list, an
 * orientation, a depth and two edge ratios, and subclasses supply geometry through the abstract
 * corner, update, replace and offset methods. Replace and SetParent keep parent links and depth in
 * step when one node takes another's slot. Remove detaches a child and reshapes its siblings,
 * either merging neighbours over the freed space or shifting later siblings by the removed span. A
 * parent left with one child is then collapsed, and a redraw is dispatched.
 */
namespace PELVOTIX.Editor.Graph
{

    using Disposition;

    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using PELVOTIX.Navigation;

    /// <summary>
    /// This class represents a Node in a graph.
    /// </summary>
    [System.Serializable]
    public abstract class GraphNode
    {
        public enum NodeType
        {
            SPLIT_NODE,
            CASE_NODE
        }
        public Face face;

        public List<GraphNode> children;

        /// <summary>
        /// Remove treats HORIZONTAL nodes as side by side, using their Left and Right edges, and
        /// any other orientation as stacked, using Up and Bottom.
        /// </summary>
        public Handle.HandleType orientation = Handle.HandleType.HORIZONTAL;

        /// <summary>
        /// 0 for the root; SetParent makes it one more than the parent's depth.
        /// </summary>
        public int depth = 0;

        public string label = "";
        public float LRatio
        {
            get { return this.lRatio; }
            set { lRatio = value; }
        }

        public float RRatio
        {
            get { return this.rRatio; }
            set { rRatio = value; }
        }

        protected GraphNode parent = null;

        /// <summary>
        /// With these defaults, a keepRatio update puts the moved edge exactly at V1 (ratio 1) and
        /// the opposite edge at V2 (ratio 0).
        /// </summary>
        protected float lRatio = 0f;

        protected float rRatio = 1f;

        public GraphNode()
        {
            children = new List<GraphNode>();
        }

        public void Replace(GraphNode oldItem, GraphNode newItem)
        {
            // Does nothing when oldItem is not a child. Otherwise the new item takes over the
            // slot, parent link, depth and orientation, and oldItem's own parent link is left
            // unchanged.
            if (children.Contains(oldItem))
            {
                var i = children.IndexOf(oldItem);
                children[i] = newItem;
                newItem.SetParent(this);
                newItem.orientation = oldItem.orientation;
            }
        }

        public void SetParent(GraphNode parent){
            this.parent = parent;
            // Only this node's depth changes, and descendants keep theirs; parent must be
            // non-null.
            depth = this.parent.depth + 1;
        }
        /// <summary>
        /// Offsets every sibling that comes after this node in the parent's list. If this node is
        /// missing from the list, IndexOf returns -1 and every sibling is offset.
        /// </summary>
        public void NotifyOffset(Vector3 offset, Handle.HandleType orientation){
            int i = this.parent.children.IndexOf(this);
            for(int m = 0; m < this.parent.children.Count; m++)
            {
                if(m > i)
                {
                    this.parent.children[m].Offset(offset, orientation);
                }
            }
        }

        /// <summary>
        /// node must be in children: otherwise IndexOf gives -1 and children[-2] throws. With merge
        /// true, neighbours take over the freed space; with merge false, later siblings shift
        /// instead.
        /// </summary>
        public void Remove(GraphNode node, bool merge = true){
            GraphNode before = null;
            GraphNode after = null;
            var isH = node.orientation == Handle.HandleType.HORIZONTAL;

            int l = children.Count;
            int i = children.IndexOf(node);
            if(i != 0){
                before = children[i - 1];
            }

            if(i != l - 1){
                after = children[i + 1];
            }

            // szone is the removed node's far edge (Right when side by side, Bottom when stacked)
            // and tzone its near edge.
            Segment szone = isH ? node.face.Right : node.face.Bottom;
            Segment tzone = isH ? node.face.Left : node.face.Up;
            if(!merge)
            {
                if(this is SplitNode){
                    isH = (this as SplitNode).splitType == Handle.HandleType.HORIZONTAL;
                }
                if (after != null)
                {
                    // The next sibling's top is pinned to the previous sibling's bottom, or to the
                    // removed node's top when the removed node was first.
                    Vertice up = before != null ? before.GetBottomLeft() : node.GetTopLeft();
                    Vertice down = before != null ? before.GetBottomRight() : node.GetTopRight();
                    
                    // Read before the replace, so prev keeps the next sibling's old top-left. The
                    // offset up - prev then moves the bottom edges of every sibling after the
                    // removed node, the next one included; for example up.y 0 and prev.y -10 give
                    // +10 in y.
                    Vertice prev = after.GetTopLeft();
                    after.ReplaceTopLeft(up);
                    after.ReplaceTopRight(down);
                    node.NotifyOffset(-(prev.Position - up.Position), Handle.HandleType.VERTICAL);
                }
                
            }
            else
            {
                //First case of split
                if (before == null && after != null)
                {
                    // First child removed: the next sibling moves its near edge straight to
                    // tzone.V1 (no keepRatio) and then adopts tzone's vertices as its corners.
                    after.UpdateLeft(tzone.V1, tzone.V2, node.orientation);
                    if (isH)
                    {
                        after.ReplaceTopLeft(tzone.V1);
                        after.ReplaceBottomLeft(tzone.V2);
                    }
                    else
                    {
                        after.ReplaceTopLeft(tzone.V1);
                        after.ReplaceTopRight(tzone.V2);
                    }
                }
                //Last case of split
                if (after == null && before != null)
                {
                    // Last child removed: the previous sibling extends its far edge to szone.V1
                    // and adopts szone's vertices.
                    before.UpdateRight(szone.V1, szone.V2, node.orientation);
                    if (isH)
                    {
                        before.ReplaceTopRight(szone.V1);
                        before.ReplaceBottomRight(szone.V2);
                    }
                    else
                    {
                        before.ReplaceBottomLeft(szone.V1);
                        before.ReplaceBottomRight(szone.V2);
                    }
                }
                //Case where there is a before and after
                if (before != null && after != null)
                {
                    // Middle child removed: both neighbours are moved to, and then share, the
                    // vertices Vertice.Avg builds from their facing corners.
                    Vertice top = isH ? Vertice.Avg(before.GetTopRight(), after.GetTopLeft()) : Vertice.Avg(before.GetBottomLeft(), after.GetTopLeft());
                    Vertice bottom = isH ? Vertice.Avg(before.GetBottomRight(), after.GetBottomLeft()) : Vertice.Avg(before.GetBottomRight(), after.GetTopRight());

                    before.UpdateRight(top, bottom, node.orientation);
                    after.UpdateLeft(top, bottom, node.orientation);

                    if (isH)
                    {
                        before.ReplaceTopRight(top);
                        before.ReplaceBottomRight(bottom);
                        after.ReplaceTopLeft(top);
                        after.ReplaceBottomLeft(bottom);
                    }
                    else
                    {
                        before.ReplaceBottomLeft(top);
                        before.ReplaceBottomRight(bottom);
                        after.ReplaceTopLeft(top);
                        after.ReplaceTopRight(bottom);
                    }
                }
            }
            // When node was the only child, none of the three cases above applies, and no sibling
            // geometry changes.
            children.Remove(node);
            // A parent left with one child is collapsed: that child takes the parent's slot in the
            // grandparent.
            if(children.Count == 1){
                var child = children[0];
                if(this.parent != null){
                    this.parent.Replace(this, child);
                    // Children are cleared before Delete, so the surviving child, now under this
                    // node's parent, is no longer listed here.
                    children.Clear();
                    Delete();
                }else if(this is SplitNode && child is SplitNode && ProjectManager.Instance.activeComicProject.format != Serialization.ComicData.Format.INFINITE_SCROLLER)
                {
                    // A root left with a single SplitNode child adopts that child's splitType,
                    // except in infinite scroller projects.
                    SplitNode us = this as SplitNode;
                    SplitNode optChild = child as SplitNode;
                    us.splitType = optChild.splitType;
                    us.orientation = optChild.splitType;
                    optChild.orientation = optChild.splitType;
                }
                // The remaining child is rebalanced whether or not it was moved up.
                child.Rebalance();
            }
            // A redraw is dispatched on every removal, on both the merge and the shift path.
            Handle.DispatchRedraw();
        }

        /// <summary>
        /// The base version does nothing; HandleSplit and Remove call it after the children change.
        /// </summary>
        public virtual void Rebalance(){
            
        }

        public abstract NodeType GetNodeType();
        public abstract void UpdateLeft(Vertice V1, Vertice V2, Handle.HandleType type, bool keepRatio = false);
        public abstract void UpdateRight(Vertice V1, Vertice V2, Handle.HandleType type, bool keepRatio = false);
        public abstract void Offset(Vector3 offset, Handle.HandleType type);
        public abstract void UpdateLeft(Handle h);
        public abstract void UpdateRight(Handle h);
        public abstract void Delete();
        public abstract int DrawLabel(int i, int k);
        public abstract void DrawHandles();
        public abstract void ClearHandles();
        public abstract void InitLeftRatios(float leftRatio, float rightRatio, Handle.HandleType type);
        public abstract void InitRightRatios(float leftRatio, float rightRatio, Handle.HandleType type);
        public abstract Vertice GetTopRight();
        public abstract Vertice GetBottomRight();
        public abstract Vertice GetTopLeft();
        public abstract Vertice GetBottomLeft();
        public abstract CaseNode FindCaseById(Guid id);
        public abstract List<Guid> GetOrderedCase();
        public abstract List<Guid> GetRightOrderedCase();
        public abstract void ReplaceTopLeft(Vertice v);
        public abstract void ReplaceTopRight(Vertice v);
        public abstract void ReplaceBottomLeft(Vertice v);
        public abstract void ReplaceBottomRight(Vertice v);
    }
}
