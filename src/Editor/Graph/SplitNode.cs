/*
 * Interior node of the page layout graph that divides its area among ordered children. In a
 * HORIZONTAL split the first child holds the left corners and the last child the right ones; in a
 * VERTICAL split the first holds the top corners and the last the bottom ones. An update sent to
 * an edge reaches only the child on that edge when the handle type matches splitType, and every
 * child otherwise. DrawHandles places a Handle between neighbours and links both children to it,
 * Rebalance flattens same-direction nesting, and the ordering methods list case ids depth first.
 */
using System.Collections.Generic;
using UnityEngine;
using PELVOTIX.Utilities;
using PELVOTIX.Navigation;
using System.Linq;
using PELVOTIX.Editor.Disposition;
namespace PELVOTIX.Editor.Graph
{
    [System.Serializable]
    public class SplitNode : GraphNode
    {
        public int n;
        /// <summary>
        /// Excluded from serialization, so each method that walks it first replaces a null list
        /// with an empty one.
        /// </summary>
        [System.NonSerialized]
        public List<Handle> handles;
        public Handle.HandleType splitType;


        public SplitNode() : base() {
            handles = new List<Handle>();
        }

        public SplitNode(int n, Handle.HandleType splitType) :base(){
            this.splitType = splitType;
            this.handles = new List<Handle>();

            this.n = n;
        }

        /// <summary>
        /// Returns this node's handles to HandleFactory and empties the child list. The children
        /// themselves are not deleted here, which Rebalance relies on after handing them to the
        /// parent.
        /// </summary>
        public override void Delete()
        {
            if (this.handles == null){ this.handles = new List<Handle>(); }
            foreach(Handle h in this.handles) { HandleFactory.ReturnHandle(h); }
            this.handles.Clear();

            this.children.Clear();
        }

        #region updating
        /// <summary>
        /// A handle of the other type runs along every child, so all of them get it; a handle of
        /// this split's type touches only the last child. For example, a HORIZONTAL split with
        /// three children and a HORIZONTAL handle at its right edge updates only children[2].
        /// </summary>
        public override void UpdateRight(Handle h)
        {   
            if(this.splitType != h.Type){
                foreach(GraphNode c in this.children){ c.UpdateRight(h);}
            }
            else{
                children[children.Count-1].UpdateRight(h);
            }
            
        }
        /// <summary>
        /// Mirror of UpdateRight: a same-type handle reaches only children[0].
        /// </summary>
        public override void UpdateLeft(Handle h)
        {
            if(this.splitType != h.Type){
                foreach(GraphNode c in this.children){ c.UpdateLeft(h);}
            }
            else{
                children[0].UpdateLeft(h);
            }
        }
        public override void Offset(Vector3 offset, Handle.HandleType type)
        {
            foreach(GraphNode c in this.children){ c.Offset(offset, type); }
        }
        /// <summary>
        /// keepRatio makes every child move with the edge; otherwise a same-type edge moves only
        /// the first child.
        /// </summary>
        public override void UpdateLeft(Vertice V1, Vertice V2, Handle.HandleType type, bool keepRatio = false)
        {
            if (!(this.splitType == type) || keepRatio){
                foreach(GraphNode c in this.children){ c.UpdateLeft(V1, V2, type, keepRatio); } }
            else{ this.children[0].UpdateLeft(V1,V2, type);}
        }

        /// <summary>
        /// Same rule on the right edge, where the last child is the one moved.
        /// </summary>
        public override void UpdateRight(Vertice V1, Vertice V2, Handle.HandleType type, bool keepRatio = false)
        {
            if (!(this.splitType == type) || keepRatio){
                foreach(GraphNode c in this.children){ c.UpdateRight(V1, V2, type, keepRatio); } }
            else{ this.children[this.children.Count-1].UpdateRight(V1,V2, type);}
        }

        #endregion
        /// <summary>
        /// Releases this node's handles and, recursively, those of every descendant.
        /// </summary>
        public override void ClearHandles()
        {
            if(this.handles == null){ this.handles = new List<Handle>() ; }
            foreach(Handle h in this.handles) { HandleFactory.ReturnHandle(h); }
            this.handles.Clear();

            int n = this.children.Count;
            for (int i = 0; i < n; i++)
            {
                this.children[i].ClearHandles();
            }
        }

        /// <summary>
        /// Existing handles go back to the factory first, so repeated redraws do not pile up
        /// handles.
        /// </summary>
        public override void DrawHandles()
        {
            if(this.handles == null){ this.handles = new List<Handle>() ; }
            foreach(Handle h in this.handles) { HandleFactory.ReturnHandle(h); }
            this.handles.Clear();

            int n = this.children.Count;
            // Only the root (depth 0) of an infinite scroller project gets an open bottom.
            bool isBottomOpen = this.depth == 0 && ProjectManager.Instance.activeComicProject.format == Serialization.ComicData.Format.INFINITE_SCROLLER ;

            for (int i = 0; i < n; i++)
            {
                // n children get n-1 inner handles; for example, 3 children get handles between
                // 0-1 and 1-2. Each handle spans child i's right edge for HORIZONTAL or its bottom
                // edge for VERTICAL, and is registered as child i's right side and child i+1's
                // left side.
                if (i != (n-1)){
                    Handle h = HandleFactory.GetHandle();

                    Vertice V1 = this.splitType == Handle.HandleType.HORIZONTAL ?
                                children[i].GetTopRight() : children[i].GetBottomLeft() ;
    
                    Vertice V2 = this.children[i].GetBottomRight();

                    h.InitHandle(V1, V2, splitType, this.children[i], this.children[i+1], isBottomOpen);
                    
                    this.handles.Add(h);

                    this.children[i].UpdateRight(h);
                    this.children[i+1].UpdateLeft(h);
                }

                // With an open bottom, the last child also gets a trailing handle with no second
                // neighbour, so 3 children get 3 handles.
                if (i == (n-1) && isBottomOpen){
                    Handle h = HandleFactory.GetHandle();

                    Vertice V1 = this.splitType == Handle.HandleType.HORIZONTAL ?
                                children[i].GetTopRight() : children[i].GetBottomLeft() ;
    
                    Vertice V2 = this.children[i].GetBottomRight();

                    h.InitHandle(V1, V2, splitType, this.children[i], null, isBottomOpen);
                    
                    this.handles.Add(h);

                    this.children[i].UpdateRight(h);
                }
                
                // Each child draws its own handles after its outer handles are linked, recursing
                // down the tree.
                this.children[i].DrawHandles();
            }
        }

        #region rebalancing 

        /// <summary>
        /// A split nested inside a parent split of the same type adds nothing, so its children are
        /// spliced into the parent in its place. For example, with parent [A, this, B] and children
        /// [x, y], InsertRange at 1 gives [A, x, y, this, B], and Remove then gives [A, x, y, B].
        /// </summary>
        public override void Rebalance()
        { 
            if (this.parent is SplitNode){
                SplitNode parentNode = this.parent as SplitNode;
                if(this.splitType == parentNode.splitType){

                    // insert current split node's children into parent node
                    int pos = parentNode.children.IndexOf(this);
                    parentNode.children.InsertRange(pos, this.children);

                    foreach(GraphNode c in this.children)
                    { c.SetParent(parentNode); }

                    // remove current node from parent node's children
                    parentNode.children.Remove(this);

                    // Delete must run after the splice because it clears this.children; the parent
                    // keeps its own references.
                    this.Delete();
                }
            }
        }

        #endregion 
        /// <summary>
        /// Labels come from orientation rather than splitType. A VERTICAL node at level 2 with 3
        /// children gets "V :2 - 3", its children are labelled at level 3, and count passes through
        /// changed only by the children.
        /// </summary>
        public override int DrawLabel(int i, int k)
        {   
            int count = i;
            label = ((this.orientation == Handle.HandleType.VERTICAL) 
                            ? "V :" 
                            : "H :") + k.ToString() + " - " + children.Count.ToString();
            k++;
            for (int j = 0; j < this.children.Count; j++)
            {
                count = children[j].DrawLabel(count, k);
            }
            return count;
        }

        public override NodeType GetNodeType()
        { return NodeType.SPLIT_NODE; }
        /// <summary>
        /// The top-right corner comes from the last child in a HORIZONTAL split and from the first
        /// in a VERTICAL one; GetBottomLeft below mirrors this choice.
        /// </summary>
        public override Vertice GetTopRight()
        {
            if (this.splitType == Handle.HandleType.HORIZONTAL){
                return children[children.Count-1].GetTopRight();
            }
            else{ return children[0].GetTopRight(); }
        }
        public override Vertice GetBottomRight()
        { return children[children.Count-1].GetBottomRight(); }
        public override Vertice GetTopLeft()
        { return children[0].GetTopLeft(); }
        public override Vertice GetBottomLeft()
        {
            if (this.splitType != Handle.HandleType.HORIZONTAL){
                return children[children.Count-1].GetBottomLeft(); 
            }
            else{ return children[0].GetBottomLeft(); }
        }
        public override void ReplaceTopLeft(Vertice v)
        { 
            children[0].ReplaceTopLeft(v);
        }
        /// <summary>
        /// The Replace methods pick the same child as the matching getter, so a replaced corner is
        /// the one the getters return.
        /// </summary>
        public override void ReplaceTopRight(Vertice v)
        {
            if (this.splitType == Handle.HandleType.VERTICAL){
                children[0].ReplaceTopRight(v);
            }
            else{
                children[children.Count-1].ReplaceTopRight(v);
            }
        }
        public override void ReplaceBottomLeft(Vertice v)
        {
            if (this.splitType == Handle.HandleType.HORIZONTAL){
                children[0].ReplaceBottomLeft(v);
            }
            else{
                children[children.Count-1].ReplaceBottomLeft(v);
            }
        }
        public override void ReplaceBottomRight(Vertice v)
        { children[children.Count-1].ReplaceBottomRight(v); }

        // Ratios
        public override void InitLeftRatios(float leftRatio, float rightRatio, Handle.HandleType type)
        {   
            this.lRatio = leftRatio;
            this.rRatio = rightRatio;
            // An edge of the other type is shared whole by every child, so each child gets the
            // same range. A same-type edge is divided by position and mapped linearly. Distances
            // run from the top-left corner down for VERTICAL, or from the bottom-left along x for
            // HORIZONTAL. For example, with range 0 to 1 and length 100, a child spanning 40 to
            // 100 gets 0.4 to 1.0.
            if (this.splitType != type){
                foreach(GraphNode c in this.children){
                    c.InitLeftRatios(this.lRatio, this.rRatio, type);
                }
            }
            else{
                Vertice V1 = this.splitType == Handle.HandleType.VERTICAL ? GetTopLeft() : GetBottomLeft();
                Vertice V2 = this.splitType == Handle.HandleType.VERTICAL ? GetBottomLeft() : GetBottomRight();

                float height = this.splitType == Handle.HandleType.VERTICAL ? Mathf.Abs(V2.Position.y - V1.Position.y) : Mathf.Abs(V2.Position.x - V1.Position.x);
                
                foreach(GraphNode c in this.children){
                    Vertice V3 = this.splitType == Handle.HandleType.VERTICAL ? c.GetTopLeft() : c.GetBottomLeft(); 
                    Vertice V4 = this.splitType == Handle.HandleType.VERTICAL ? c.GetBottomLeft() : c.GetBottomRight();
                    float ratio1 = this.splitType == Handle.HandleType.VERTICAL ? Mathf.Abs(V3.Position.y - V1.Position.y) : Mathf.Abs(V3.Position.x - V1.Position.x);
                    float ratio2 = this.splitType == Handle.HandleType.VERTICAL ? Mathf.Abs(V4.Position.y - V1.Position.y) : Mathf.Abs(V4.Position.x - V1.Position.x);

                    c.InitLeftRatios(this.lRatio + (this.rRatio - this.lRatio)*(ratio1/height), 
                                    this.lRatio + (this.rRatio - this.lRatio)*(ratio2/height), type);
                }
            }
        }
        public override void InitRightRatios(float leftRatio, float rightRatio, Handle.HandleType type)
        {
            this.lRatio = leftRatio;
            this.rRatio = rightRatio;

            if (this.splitType != type){
                foreach(GraphNode c in this.children){
                    c.InitRightRatios(this.lRatio, this.rRatio, type);
                }
            }
            else{
                // Same mapping, measured from the opposite end: from the bottom-left up for
                // VERTICAL, and from the bottom-right back along x for HORIZONTAL. Each child's
                // first ratio is therefore taken at its bottom or right corner.
                Vertice V1 = this.splitType == Handle.HandleType.VERTICAL ? GetBottomLeft() : GetBottomRight();
                Vertice V2 = this.splitType == Handle.HandleType.VERTICAL ? GetTopLeft() : GetBottomLeft();

                float height = this.splitType == Handle.HandleType.VERTICAL ? Mathf.Abs(V2.Position.y - V1.Position.y) : Mathf.Abs(V2.Position.x - V1.Position.x);
                
                foreach(GraphNode c in this.children){
                    Vertice V3 = this.splitType == Handle.HandleType.VERTICAL ? c.GetBottomLeft() : c.GetBottomRight();
                    Vertice V4 = this.splitType == Handle.HandleType.VERTICAL ? c.GetTopLeft() : c.GetBottomLeft();
                    float ratio1 = this.splitType == Handle.HandleType.VERTICAL ? Mathf.Abs(V3.Position.y - V1.Position.y) : Mathf.Abs(V3.Position.x - V1.Position.x);
                    float ratio2 = this.splitType == Handle.HandleType.VERTICAL ? Mathf.Abs(V4.Position.y - V1.Position.y) : Mathf.Abs(V4.Position.x - V1.Position.x);

                    c.InitRightRatios(this.lRatio + (this.rRatio - this.lRatio)*(ratio1/height), 
                                    this.lRatio + (this.rRatio - this.lRatio)*(ratio2/height), type);
                }
            }

        }
        /// <summary>
        /// Depth-first search in child order; the first match wins, and null means no descendant
        /// has the id.
        /// </summary>
        public override CaseNode FindCaseById(System.Guid id)
        {
            foreach (var child in children)
            {
                CaseNode matchingNode = child.FindCaseById(id);
                if (matchingNode != null)
                    return matchingNode;
            }
            return null;
        }   

        /// <summary>
        /// Concatenates case ids in child order, depth first.
        /// </summary>
        public override List<System.Guid> GetOrderedCase()
        {
            List<System.Guid> res = new List<System.Guid>();
            foreach (GraphNode c in this.children)
            {
                res.AddRange(c.GetOrderedCase());
            }
            return res;
        }

        /// <summary>
        /// VERTICAL keeps child order while HORIZONTAL reverses it: children [A, B, C] give C's
        /// ids, then B's, then A's.
        /// </summary>
        public override List<System.Guid> GetRightOrderedCase()
        {
            List<System.Guid> res = new List<System.Guid>();
            if (this.splitType == Handle.HandleType.VERTICAL){
                for (int i = 0; i < this.children.Count; i++)
                {
                    res.AddRange(this.children[i].GetRightOrderedCase());
                }
            }
            else{
                for (int i = this.children.Count-1; i >= 0; i--)
                {
                    res.AddRange(this.children[i].GetRightOrderedCase());
                }    
            }
            return res;
        }
    }
}
