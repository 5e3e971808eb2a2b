/*
 * Runs CreatePDF on Start, which loads three PNG files from Application.dataPath into textures,
 * waiting one frame after each load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class SimplePDF : MonoBehaviour
{

	internal string attacName = "SimplePDF.pdf";

	IEnumerator Start()
	{
		yield return StartCoroutine(CreatePDF());
	}
	public IEnumerator CreatePDF()
	{
		var images = new Texture2D[3];
		// The 0x0 size is a placeholder; LoadImage resizes each texture to the PNG's own size.
		images[0] = new Texture2D(0, 0);
		images[1] = new Texture2D(0, 0);
		images[2] = new Texture2D(0, 0);
		// ReadAllBytes throws if a file is missing, which ends the coroutine there.
		ImageConversion.LoadImage(images[0], File.ReadAllBytes(Path.Combine(Application.dataPath, "Webtest_1-0.png")));
		yield return null;
		ImageConversion.LoadImage(images[1], File.ReadAllBytes(Path.Combine(Application.dataPath, "Webtest_1-1.png")));
		yield return null;
		ImageConversion.LoadImage(images[2], File.ReadAllBytes(Path.Combine(Application.dataPath, "Webtest_1-2.png")));
		yield return null;
		yield return null;
	}
}
