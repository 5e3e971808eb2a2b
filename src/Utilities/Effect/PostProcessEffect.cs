/*
 * Applies one full-screen effect to the camera image: Unity calls OnRenderImage each frame, which
 * blits the source through the material GetCurrentMat picks for the selected Effect, so setting
 * Current changes the effect from the next frame.
 */
using UnityEngine;

namespace PELVOTIX.Utilities.Effect
{
	public class PostProcessEffect : MonoBehaviour
	{
		public enum Effect
		{
			NONE,
			SEPIA,
			GRAYSCALE,
			NEGATIVE,
			CARTOONIZE,
			COLORIZED
		}

		[SerializeField]
		private Effect current;

		[SerializeField]
		private Material standard;

		[SerializeField]
		private Material colorized;

		[SerializeField]
		private Material sepia;

		[SerializeField]
		private Material grayscale;

		[SerializeField]
		private Material negative;

		[SerializeField]
		private Material cartoonize;

		public Effect Current { get => current; set => current = value; }

		private void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			Graphics.Blit(source, destination, GetCurrentMat());
		}

		public Material GetCurrentMat()
		{
			switch (current)
			{
				case Effect.NONE:
					return standard;
				case Effect.COLORIZED:
					return colorized;
				case Effect.SEPIA:
					return sepia;
				case Effect.GRAYSCALE:
					return grayscale;
				case Effect.NEGATIVE:
					return negative;
				case Effect.CARTOONIZE:
					return cartoonize;
				// Values outside the enum, such as an out-of-range cast, fall back to the standard
				// material like NONE.
				default:
					return standard;
			}
		}
	}
}
