/*
 * Holds one page's layout tree under a root SplitNode and forwards case lookup and ordering
 * requests to that root.
 */
namespace PELVOTIX.Editor.Graph
{
    using Disposition;

    using System;
    using System.Collections.Generic;
    using UnityEngine;
    [System.Serializable]
    public class PageGraph{
        public GraphNode root;

        public Dictionary<Guid, Vertice> vertices;
        
        /// <summary>
        /// Wraps the given node as the only child of a fresh root, replacing any previous root: the
        /// root gets depth 0, the child depth 1 and the label "1-1".
        /// </summary>
        public void Init(GraphNode graph)
        {
            this.root = new SplitNode();
            this.root.label = "root";
            this.root.children = new List<GraphNode>();
            this.root.children.Add(graph);
            this.root.depth = 0;
            graph.SetParent(root);
            graph.label = "1-1";
        }

        public CaseNode FindCaseById(Guid caseId)
        {
           return this.root.FindCaseById(caseId);
        }
        public List<Guid> GetOrderedCase()
        {
            return this.root.GetOrderedCase();
        }

        public List<Guid> GetRightOrderedCase()
        {
            return this.root.GetRightOrderedCase();
        }

        public void Delete()
        {
            root.Delete();
            // vertices is cleared only after the tree has been torn down.
            this.vertices = null;
        }

        /// <summary>
        /// Appends node as the root's last child with the root's splitType as its orientation and
        /// depth 1; the cast expects root to be a SplitNode, as Init makes it.
        /// </summary>
        public void Insert(CaseNode node)
        {
            GraphNode oldRoot = root.children[0];
            SplitNode rootSplitNode = this.root as SplitNode;
            rootSplitNode.children.Add(node);
            node.orientation = rootSplitNode.splitType;
            node.SetParent(rootSplitNode);
        }
    }
}
