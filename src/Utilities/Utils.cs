using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;


namespace PELVOTIX.Utilities
{
	/// <summary>
	/// This class contains common tools like finding children, computing the bounding box of items, deep copies and overlap checks.
	/// </summary>
	public class Utils : MonoBehaviour
	{
		public static Utils Instance;

		/// <summary>
		/// This function is used to destroy the utils script if it exists in every scene.
		/// </summary>
		private void Awake()
		{
			// A second Utils removes its whole GameObject, not only this component, and stops
			// before taking the slot.
			if (Instance != null)
			{
				DestroyImmediate(gameObject);
				return;
			}

			Instance = this;
		}

		/// <summary>
		/// This function is used to find a children with its name in the transform heirarhie.
		/// </summary>
		/// <param name="parent"> the transform that is used to begnin the search.</param>
		/// <param name="childName"> the child to find in transform heirarhie.</param>
		/// <returns> the child found</returns>
		public Transform RecursiveFindChild(Transform parent, string childName)
		{
			// Depth first: a child's subtree is searched before its later siblings, so the first
			// match in that order wins; null if none.
			foreach (Transform child in parent)
			{
				if (child.name == childName)
				{
					return child;
				}
				else
				{
					Transform found = RecursiveFindChild(child, childName);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// This function give the Rect of the group of items by calculating the bouding box of the item.
		/// </summary>
		/// <param name="list"> the list of item to calculate the bouding box from</param>
		public Rect GetGroupRect(List<ItemWrapper> list)
		{
			// An empty list leaves these arrays empty, and Mathf.Min and Mathf.Max then return 0,
			// giving a zero-sized rect at the origin.
			float[] MinX = new float[list.Count];
			float[] MaxX = new float[list.Count];
			float[] MinY = new float[list.Count];
			float[] MaxY = new float[list.Count];

			for (int i = 0; i < list.Count; ++i)
			{
				RectTransform rectTransform = list[i].GetTransform().gameObject.GetComponent<RectTransform>();
				// Uses sizeDelta as the full size and localPosition as the centre, so it only
				// holds for items with a centred pivot whose anchors meet.
				float half_Width = rectTransform.sizeDelta.x / 2;
				float half_height = rectTransform.sizeDelta.y / 2;
				// Example: an item at x 100 with width 40 spans 80 to 120.
				MinX[i] = list[i].GetTransform().localPosition.x - half_Width;
				MaxX[i] = list[i].GetTransform().localPosition.x + half_Width;
				MinY[i] = list[i].GetTransform().localPosition.y - half_height;
				MaxY[i] = list[i].GetTransform().localPosition.y + half_height;
			}

			float minX = Mathf.Min(MinX);
			float maxX = Mathf.Max(MaxX);
			float minY = Mathf.Min(MinY);
			float maxY = Mathf.Max(MaxY);

			return Rect.MinMaxRect(minX, minY, maxX, maxY);
		}

		/// <summary>
		/// This function is used to deep copy of an element. It was use to make a deep copy of the group of items.
		/// </summary>
		/// <typeparam name="T"> the type of the item to copy</typeparam>
		/// <param name="item"> the item to copy</param>
		/// <returns> a copy, fully instantiate,of item</returns>
		public static T DeepCopy<T>(T item)
		{
			// BinaryFormatter only accepts a type marked Serializable, and it throws on anything
			// else.
			BinaryFormatter formatter = new BinaryFormatter();
			MemoryStream stream = new MemoryStream();
			formatter.Serialize(stream, item);
			stream.Seek(0, SeekOrigin.Begin);
			T result = (T)formatter.Deserialize(stream);
			stream.Close();
			return result;
		}

		/// <summary>
		/// This function return of the two artboard overlay. It's used in the placing item function to check if an item can be placed between two 
		/// differents artboard
		/// </summary>
		/// <param name="box"> the first artboard to check the overlay from </param>
		/// <param name="it"> the second artboard to check the overlay from</param>
		/// <returns>true if the two artboard are overlapping and false if it's not</returns>
		public bool OverlapAsset(RectTransform box, RectTransform it)
		{
			Rect A = GetWorldRect(box);
			Rect B = GetWorldRect(it);

			// The true argument lets a rect with negative width or height still be tested, after
			// flipping it.
			return A.Overlaps(B, true);
		}

		/// <summary>
		/// This function computes the world space Rect of a RectTransform, used by the overlap check.
		/// </summary>
		/// <param name="rt">the floor artboard</param>
		/// <returns> the Rect built from the world corners of rt</returns>
		public static Rect GetWorldRect(RectTransform rt)
		{
			// Convert the rectangle to world corners and grab the bottom left
			Vector3[] corners = new Vector3[4];
			rt.GetWorldCorners(corners);
			// Corner 0 is bottom left and corner 2 is top right, so their difference gives the
			// width and height in world units.
			Vector2 bottomLeft = corners[0];

			// Rescale the size appropriately based on the current Canvas scale
			Vector2 scaledSize = corners[2] - corners[0];

			// This rect only matches the element when it has no rotation, since the corners are
			// taken as axis aligned.
			return new Rect(bottomLeft, scaledSize);
		}

		/// <summary>
		/// Check if a position in the world is in the RectTransform
		/// </summary>
		public bool Contains(RectTransform rec, Vector3 pos)
		{
			// The point is brought into the rect's local space, where rect is expressed, so pivot,
			// scale and rotation are all taken into account.
			return rec.rect.Contains(rec.transform.InverseTransformPoint(pos));
		}
	}
}
