/*
 * Pools Handle instances through one scene-wide instance. GetHandle reuses a stacked handle or
 * creates one from the prefab, and ReturnHandle deactivates a handle and stacks it for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PELVOTIX.Editor.Disposition
{
	public class HandleFactory : MonoBehaviour
	{
		[SerializeField] private Handle handlePrefab;
		private Stack<Handle> handles;
		public static HandleFactory Instance;

		private void Awake()
		{
			if (Instance != null)
			{
				// A second factory destroys its own object, so Instance keeps the first.
				DestroyImmediate(this.gameObject);
				return;
			}
			Instance = this;
			handles = new Stack<Handle>();
		}

		public static Handle GetHandle()
		{
			if (Instance.handles.Count > 0)
			{
				Handle h = Instance.handles.Pop();
				h.gameObject.SetActive(true);
				// Scale is reset to 1 on each handout, because reparenting keeps world scale and
				// can leave the local scale changed.
				h.transform.localScale = Vector3.one;
				return h;
			}

			Handle handle = Instantiate(Instance.handlePrefab);
			handle.transform.SetParent(Instance.transform);
			handle.transform.localScale = Vector3.one;
			return handle;
		}

		public static void ReturnHandle(Handle h)
		{
			h.DeInit();
			h.gameObject.SetActive(false);
			h.transform.SetParent(Instance.transform);
			// The Contains check stops a handle returned twice from being handed out twice.
			if (!Instance.handles.Contains(h))
			{
				Instance.handles.Push(h);
			}
			else
			{
				Debug.Log("Prevent double insert in handle stack");
			}
		}
	}
}
