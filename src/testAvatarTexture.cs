/*
 * Flattens the RawImage textures of textToMerge into one texture sized to ParentText's rect,
 * placing each one at its anchoredPosition taken as a pixel offset, then shows the result in
 * Result. Each merge step copies the whole canvas into a new texture before drawing over it. Apply
 * runs once at the end to upload the finished pixels.
 */
using PELVOTIX.Editor;
using PELVOTIX.Avatar;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class testAvatarTexture : MonoBehaviour
{
    public RectTransform ParentText;
    public List<GameObject> textToMerge;
    public RawImage Result;

    public void MergeAllAnatomyItem()
    {

        // The casts truncate, so a rect 300.7 wide gives 300 pixels.
        int width = (int)ParentText.rect.width;
        int height = (int)ParentText.rect.height;

        Texture2D _finalTextureOutput = new Texture2D(width, height);
        foreach (GameObject button in textToMerge)
        {
            RawImage data = button.GetComponent<RawImage>();
            Texture2D objText = data.texture as Texture2D;

            RectTransform item = button.GetComponent<RectTransform>();

            Vector2 imagePosition = item.anchoredPosition;

            _finalTextureOutput = CombineTexutes(_finalTextureOutput, objText, imagePosition);
        }

        _finalTextureOutput.Apply();
        Result.texture = _finalTextureOutput;
    }

    private Texture2D CombineTexutes(Texture2D _textureA, Texture2D _textureB, Vector2 imagePosition)
    {
        Texture2D _finalTextureOutput = new Texture2D(_textureA.width, _textureA.height);
        _finalTextureOutput.SetPixels(_textureA.GetPixels());

        for (int xIndex = 0; xIndex < _textureB.width; xIndex++)
        {
            for (int yIndex = 0; yIndex < _textureB.height; yIndex++)
            {
                // Texture y counts up from the bottom row: at anchoredPosition (10.4, -3), source
                // pixel (0, 0) lands at (10, -3) and is dropped.
                Vector2Int pos = Vector2Int.RoundToInt(imagePosition * 1 + new Vector2(xIndex, yIndex));
                // Pixels that land outside the canvas are dropped. Only pixels with non-zero
                // alpha are copied, so transparent areas keep what lies beneath.
                if (pos.x >= 0 && pos.y >= 0 && pos.x < _finalTextureOutput.width && pos.y < _finalTextureOutput.height)
                {
                    Color colorResult = _textureB.GetPixel(xIndex, yIndex);
                    if (colorResult.a > 0)
                    {
                        _finalTextureOutput.SetPixel(pos.x, pos.y, colorResult);
                    }
                }
            }
        }

        return _finalTextureOutput;
    }
}
