/*
 * A draggable bar that splits two graph nodes, laid along the segment between two vertices. It
 * moves in one axis only, limited to the middle half of the nodes' combined span. Dragging moves
 * both vertices and updates the edges of the nodes next to it. It then tells every live handle to
 * redraw through a static event, and records the whole drag as one undoable step. InitDrag must
 * run before ApplyDrag so the drag bounds and node ratios are set.
 */
using System;
using System.Collections.Generic;
using PELVOTIX.Editor.Graph;
using PELVOTIX.Editor.Global;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

namespace PELVOTIX.Editor.Disposition
{
	public class Handle : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
	{
		public class HandleData
		{
			public Vector3 position;
			public Guid id;

			private HandleData()
			{
				id = System.Guid.NewGuid();
			}
		}

		public delegate void AskRedraw();
		/// <summary>
		/// Every handle subscribes its Redraw in Awake and removes it in OnDestroy, so one dispatch
		/// redraws all live handles.
		/// </summary>
		public static event AskRedraw OnRedrawAsked;
		public static void DispatchRedraw()
		{
			if(OnRedrawAsked != null)
			{
				OnRedrawAsked();
			}
		}

		public delegate void Drag(Vector3 offset);
		public event Drag OnDragging;

		public enum HandleType { VERTICAL, HORIZONTAL }

		private float height = 10.0f;
		private RectTransform rect;
		private HandleType type = HandleType.HORIZONTAL;
		public HandleType Type { get { return type; } set { type = value; } }
		private List<Vertice> vertices;
		private Vertice v1, v2;
		public Vertice V1 { get { return v1; } set { v1 = value; } }
		public Vertice V2 { get { return v2; } set { v2 = value; } }
		private GraphNode left, right;
		private bool isInfinite;

		private Vector3 lv1, lv2, rv1, rv2;

		private void Awake()
		{
			rect = gameObject.GetComponent<RectTransform>();
			OnRedrawAsked += Redraw;
			vertices = new List<Vertice>();
		}

		public void Subscribe(Vertice v)
		{
			if (!vertices.Contains(v))
			{
				vertices.Add(v);
			}
		}

		public void UnSubscribe(Vertice v)
		{
			vertices.Remove(v);
		}

		public void NotifyAll(Vector3 offset)
		{
			foreach (Vertice v in vertices)
			{
				v.HandleDrag(offset);
			}
		}

		public void InitHandle(Vertice v1, Vertice v2, HandleType type, GraphNode left, GraphNode right, bool isInfinite = false)
		{
			V1 = v1;
			V2 = v2;
			// Replacing the list drops any subscriptions left from a previous use of a pooled
			// handle.
			this.vertices = new List<Vertice>();
			this.type = type;
			this.left = left;
			this.right = right;
			this.isInfinite = isInfinite;
			Redraw();
		}

		public void DeInit()
		{
			vertices.Clear();
		}

		/// <summary>
		/// Centres the bar on the vertices' midpoint and sizes it to their distance by a fixed
		/// thickness. The midpoint is mapped through CaseFactory's transform to world space, and
		/// horizontal bars are turned 90 degrees about z.
		/// </summary>
		private void Redraw()
		{
			transform.position = CaseFactory.Instance.transform.TransformPoint((V1.Position + V2.Position) * 0.5f);
			float distance = Vector3.Distance(V1.Position, V2.Position);
			transform.rotation = (type == HandleType.VERTICAL) ? Quaternion.identity : Quaternion.Euler(Vector3.forward * 90.0f);
			rect.sizeDelta = new Vector2(distance, height);
		}

		private void Update()
		{
			Redraw();
		}

		private void OnDestroy()
		{
			OnRedrawAsked -= Redraw;
		}

		private Vector3 totalOffset = Vector3.zero;

		private void InitDrag()
		{
			// Caches the drag limits in world space. For example, if the ends are at x 0 and 100,
			// lv1 becomes 25 and rv2 becomes 75, so the handle stays within the middle half.
			lv1 = CaseFactory.Instance.transform.TransformPoint(left.GetTopLeft().Position);
			rv2 = CaseFactory.Instance.transform.TransformPoint(((right != null) ? right.GetBottomRight() : left.GetBottomRight()).Position);
			Vector3 length = rv2 - lv1;
			lv1 += length * 0.25f;
			rv2 -= length * 0.25f;

			left.InitLeftRatios(0.0f, 1.0f, type);
			if(right != null)
			{
				right.InitRightRatios(0.0f, 1.0f, type);
			}
		}

		private void ApplyDrag(Vector3 offset)
		{
			// The offset is in world space, so it is converted into CaseFactory's local space
			// before it moves the vertices.
			V1.Position += CaseFactory.Instance.transform.InverseTransformVector(offset);
			V2.Position += CaseFactory.Instance.transform.InverseTransformVector(offset);
			left.UpdateRight(V1, left.GetTopLeft(), Type, true);
			if (!isInfinite)
			{
				right.UpdateLeft(V1, right.GetBottomRight(), Type, true);
			}
			else
			{
				left.NotifyOffset(offset, Type);
			}
			
			if (OnRedrawAsked != null)
			{
				OnRedrawAsked();
			}

			PageEditor.instance.NotifyChanged();
		}

		public void OnDrag(PointerEventData eventData)
		{
			// Raw mouse axes are scaled by 20 and only the component on the handle's axis is kept.
			float h = Input.GetAxis("Mouse X") * 20.0f, v = Input.GetAxis("Mouse Y") * 20.0f;
			Vector3 offset = (type == HandleType.VERTICAL) ? Vector3.up * v : Vector3.right * h;
			float leftBound = (type == HandleType.VERTICAL) ? (lv1.y - transform.position.y) : (rv2.x - transform.position.x);
			float rightBound = (type == HandleType.VERTICAL) ? (rv2.y - transform.position.y) : (lv1.x - transform.position.x);

			bool canMove = false;
			if (type == HandleType.VERTICAL)
			{
				canMove |= Vector3.Dot(offset, Vector3.up) > 0 && offset.y < leftBound;
				// A move back toward lv1 (or rv2 for vertical bars) has no limit when the handle
				// is infinite.
				canMove |= (Vector3.Dot(offset, Vector3.up) < 0) && (isInfinite || offset.y > rightBound);
			}
			else
			{
				canMove |= Vector3.Dot(offset, Vector3.right) > 0 && offset.x < leftBound;
				canMove |= (Vector3.Dot(offset, Vector3.right) < 0 && (isInfinite || offset.x > rightBound));
			}

			if (canMove)
			{
				totalOffset += offset;
				ApplyDrag(offset);
			}
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			totalOffset = Vector3.zero;
			InitDrag();
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			Vector3 localOffset = totalOffset;
			// The total is copied so the closures keep this drag's value after totalOffset is
			// reset by the next drag. Each action redoes InitDrag because the limits and ratios
			// may have changed since.
			Action redo = () => {
				InitDrag();
				ApplyDrag(localOffset);
			};
			Action undo = () => {
				InitDrag();
				ApplyDrag(-localOffset);
			};
			Utilities.ActionStack.Push(redo, undo, true);
		}
	}
}
