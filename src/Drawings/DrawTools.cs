/*
 * Static routines that edit Unity Texture2D pixels on the CPU: they stamp circles, circular
 * sectors, rectangles, thick lines and other textures onto a target, and they also flood-fill,
 * erase by colour, mask and resize. Most shape and stamp methods follow one path. They build a
 * bounding box for the shape and clip it against the texture with QuadIntersect. They read that
 * block once with GetPixels and walk it with GetIndex's row-major indices. Each covered pixel is
 * combined through ApplyColor according to a DrawType, then the block is written back at the same
 * origin and Apply uploads it. Overloads that take a SourceTexture read their base pixels from the
 * source and write the result into the target at the same coordinates. When a stamp is scaled, a
 * temporary texture is created by ResizeTexture and destroyed by ReleaseResized on each return
 * path.
 */
using System.Collections.Generic;
using UnityEngine;
namespace PELVOTIX.Drawings
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share nothing except the textures passed
    /// to them, and each call ends with its own SetPixels and Apply.
    /// </summary>
    public class DrawTools
    {

        // Angle Drawing
        //  for Layers

        public static void DrawAngle(Texture2D targetTexture, float radius, Vector2 center, Vector2 beginAngle, Vector2 endAngle, Color sphereColor, float falloff)
        {
            // GetPixels and SetPixels need a CPU-readable texture, so an unreadable target is
            // logged and left untouched.
            if (!targetTexture.isReadable)
            {
                Debug.Log("texture non readable");
                return;
            }
            // Bottom-left corner of the square that bounds the circle; for center (50,50) and
            // radius 10 this is (40,40), with a side of 20.
            Vector2 position = center - Vector2.one * radius;
            Vector2 intPos = Vector2.zero;
            Vector2 intDim = Vector2.zero;
            // Clips the bounding square to the texture. intPos and intDim describe only the
            // visible part, so a circle hanging off an edge still draws its inside portion, and
            // one fully outside returns early.
            if (!QuadIntersect(Vector2.zero, new Vector2(targetTexture.width, targetTexture.height), position, Vector2.one * 2 * radius, out intPos, out intDim))
                return;
            // The block arrives row-major, intDim.x pixels per row, which is the layout GetIndex
            // assumes for the local (i, j) coordinates below.
            var pixels = targetTexture.GetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y);
            // Circle center in block-local coordinates. With position (-5,10) and radius 10 the
            // clip starts at intPos (0,10), so offsetPos = (10,10) - (5,0) = (5,10), which is the
            // texture center (5,20) minus intPos.
            Vector2 offsetPos = Vector2.one * radius - (intPos - position);
            for (int i = 0; i < intDim.x; i++)
            {
                for (int j = 0; j < intDim.y; j++)
                {
                    Vector2 tempPos = new Vector2(i, j);
                    int index = GetIndex(tempPos, intDim);
                    // The offset from the center is widened to a Vector3 with z = 0, so each Cross
                    // below has only a z component, equal to temp.x*angle.y - temp.y*angle.x.
                    Vector3 temp = tempPos - offsetPos;
                    bool b = true;

                    // A pixel is inside the sector when it lies strictly counterclockwise of
                    // beginAngle and strictly clockwise of endAngle, each within a half-turn, so
                    // the drawn wedge is where those two half-planes overlap. For beginAngle (1,0)
                    // and endAngle (0,1), the offset (1,1) gives -1 and +1, so the upper-right
                    // quadrant is drawn. The exact center pixel gives zero for both and is
                    // skipped.
                    b = Vector3.Cross(temp, beginAngle).z < 0 && Vector3.Cross(temp, endAngle).z > 0;


                    if (Vector2.Distance(tempPos, offsetPos) < radius & b)
                    {
                        float distanceVar = Vector2.Distance(tempPos, offsetPos);
                        float falloffCalc;


                        // Pixels closer than radius*(1 - falloff) get full strength. With falloff
                        // 0 this covers every pixel inside the radius, so the ramp and its
                        // division by falloff are never reached.
                        if (distanceVar < radius * (1 - falloff))
                        {
                            falloffCalc = 1;
                        }
                        else if (radius * (1 - falloff) <= distanceVar && distanceVar < radius)
                        {
                            // Linear ramp from 1 at the inner edge to 0 at the radius. For radius
                            // 10 and falloff 0.5, the inner edge is 5 and d = 7.5 gives -7.5/5 + 2
                            // = 0.5.
                            falloffCalc = -distanceVar / (radius * falloff) + (1 / falloff);
                        }
                        else
                        {
                            falloffCalc = 0;
                        }

                        // The pixel is tinted toward sphereColor by strength times the colour's
                        // alpha, and its original alpha is restored. The sector therefore
                        // recolours without changing transparency and bypasses ApplyColor and
                        // DrawType.
                        var v = pixels[index].a;
                        pixels[index] = Color.Lerp(pixels[index], sphereColor, falloffCalc * sphereColor.a);
                        pixels[index].a = v;

                    }

                }
            }
            // The block is written back at the same clipped origin and size it was read from, so
            // nothing outside the visible part of the bounding square changes.
            targetTexture.SetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y, pixels);
            targetTexture.Apply();
        }
        // Textures apply
        /// <summary>
        ///  applies a texture to another texture
        /// </summary>
        /// <remarks>run Texture2D::Apply to make changes effective</remarks>
        public static void ApplyTexture(Texture2D targetTexture, Texture2D applyTex, Vector2 center, DrawProperties.DrawType type = DrawProperties.DrawType.Replace, float scale = 1)
        {

            // Holds either a new resized texture or the caller's own texture. ReleaseResized
            // relies on that reference difference to decide whether to destroy it.
            Texture2D inputTexture;
            if (scale != 1)
            {
                // ResizeTexture only shrinks. Any scale of 1 or more comes back as a same-size
                // copy, so a scale above 1 costs a copy without enlarging the stamp.
                inputTexture = ResizeTexture(applyTex, ImageFilterMode.Biliner, scale);

            }
            else
            {
                inputTexture = applyTex;
            }
            Vector2 textDim = new Vector2(inputTexture.width, inputTexture.height);

            // The readability check runs after resizing because the resized copy is the texture
            // actually read. The copy is released on this early return as well.
            if (!targetTexture.isReadable || !inputTexture.isReadable)
            {
                Debug.Log("texture non readable");
                ReleaseResized(inputTexture, applyTex);
                return;
            }

            // Centers the stamp on center. A 64x32 stamp at (100,100) starts at (68,84).
            Vector2 position = center - textDim * 0.5f;
            Vector2 intPos = Vector2.zero, intDim = Vector2.zero;
            // Clips the stamp rectangle against the target. If there is no overlap, the temporary
            // copy is destroyed before returning.
            if (!QuadIntersect(Vector2.zero, new Vector2(targetTexture.width, targetTexture.height), position, textDim, out intPos, out intDim))
            {
                ReleaseResized(inputTexture, applyTex);
                return;
            }

            var pixels = targetTexture.GetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y);
            // The offset of the clipped block inside the stamp. If the stamp starts at (-10,5) and
            // the clip starts at (0,5), the offset is (10,0), so stamp columns from 10 onward line
            // up with target column 0.
            Vector2 offsetPos = -(position - intPos);

            // Reads a block of the same size from the stamp, so one index addresses matching
            // pixels in both arrays.
            var inputPixels = inputTexture.GetPixels((int)offsetPos.x, (int)offsetPos.y, (int)intDim.x, (int)intDim.y);
            for (int i = 0; i < intDim.x; i++)
            {
                for (int j = 0; j < intDim.y; j++)
                {
                    int index = GetIndex(new Vector2(i, j), intDim);
                    // The stamp pixel is the applied colour and the target pixel is the base. With
                    // Replace, stamp alpha is copied as is; with Interpolate, stamp alpha sets the
                    // blend weight.
                    ApplyColor(pixels[index], inputPixels[index], out pixels[index], type);
                }
            }
            targetTexture.SetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y, pixels);
            targetTexture.Apply();
            // The resized copy is destroyed only after SetPixels and Apply, because its pixels
            // were already copied into the inputPixels array.
            ReleaseResized(inputTexture, applyTex);

        }

        /// <summary>
        /// Applies a texture to another texture dumb
        /// </summary>
        /// <remarks>
        /// run Texture2D::apply() to make changes effective
        /// </remarks>
        public static void ApplyTextureDumb(Texture2D targetTexture, Texture2D applyTex,  DrawProperties.DrawType type = DrawProperties.DrawType.Replace)
        {
           
            // Works on whole textures by flat index with no position, readability or size check.
            // The loop runs over the stamp's length, so the target needs at least as many pixels
            // and both need the same width for rows to line up.
            Color32[] pixels = targetTexture.GetPixels32();
            Color32[] inputPixels = applyTex.GetPixels32();
            for (int i = 0; i < inputPixels.Length; i++)
            {
                // Uses the Color32 overload of ApplyColor. The bytes convert to Color for blending
                // and back to bytes, so results are quantized to 1/255 steps.
                ApplyColor(pixels[i],inputPixels[i], out pixels[i], type);
            }
            targetTexture.SetPixels32(pixels);
            targetTexture.Apply();
        }



        // Multi Layer Drawing
        //drawing shapes from source to target
        public static void ApplyTexturePartial(Texture2D TargetTexture, Texture2D SourceTexture, Vector2 PartialDimension, Vector2 PartialCenter, DrawProperties.DrawType type = DrawProperties.DrawType.Replace, float scale = 1)
        {
            // Both textures are read at the same coordinates, so their sizes must match exactly or
            // the source block would come from a different place.
            if (TargetTexture.height != SourceTexture.height || TargetTexture.width != SourceTexture.width)
            {
                Debug.Log("dimensions don't match");
                return;
            }
            if (!CheckTextures(TargetTexture, SourceTexture))
            {
                Debug.Log("textures non valid");
                return;
            }
            // The partial rectangle is given by its center and size; its bottom-left corner is
            // center minus half the size.
            Vector2 position = PartialCenter - PartialDimension / 2f;
            Vector2 intPos = Vector2.zero;
            Vector2 intDim = Vector2.zero;
            if (!QuadIntersect(Vector2.zero, new Vector2(TargetTexture.width, TargetTexture.height), position, PartialDimension, out intPos, out intDim))
                return;


            var pixels = TargetTexture.GetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y);
            // The source block matches the target block pixel for pixel, so the source is copied
            // or blended over the target only inside the clipped rectangle.
            var pixels2 = SourceTexture.GetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y);

            for (int i = 0; i < intDim.x; i++)
            {
                for (int j = 0; j < intDim.y; j++)
                {
                    int index = GetIndex(new Vector2(i, j), intDim);
                    ApplyColor(pixels[index], pixels2[index], out pixels[index], type);
                }
            }
            TargetTexture.SetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y, pixels);
            TargetTexture.Apply();


        }
        /// <summary>
        /// Uses applyTex as a stencil for a flat colour rather than copying its pixels. Each stamp
        /// pixel decides how much of applyColor lands on the target at that spot.
        /// </summary>
        public static void ApplyTextureShape(Texture2D targetTexture, Texture2D applyTex, Vector2 center, Color applyColor, DrawProperties.DrawType type = DrawProperties.DrawType.Interpolate, float scale = 1)
        {

            Texture2D inputTexture;
            if (scale != 1)
            {
                inputTexture = ResizeTexture(applyTex, ImageFilterMode.Biliner, scale);

            }
            else
            {
                inputTexture = applyTex;
            }
            Vector2 textDim = new Vector2(inputTexture.width, inputTexture.height);

            if (!targetTexture.isReadable || !inputTexture.isReadable)
            {
                Debug.Log("texture non readable");
                ReleaseResized(inputTexture, applyTex);
                return;
            }

            Vector2 position = center - textDim * 0.5f;
            Vector2 intPos = Vector2.zero, intDim = Vector2.zero;
            if (!QuadIntersect(Vector2.zero, new Vector2(targetTexture.width, targetTexture.height), position, textDim, out intPos, out intDim))
            {
                ReleaseResized(inputTexture, applyTex);
                return;
            }

            var pixels = targetTexture.GetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y);
            Vector2 offsetPos = -(position - intPos);

            var inputPixels = inputTexture.GetPixels((int)offsetPos.x, (int)offsetPos.y, (int)intDim.x, (int)intDim.y);
            for (int i = 0; i < intDim.x; i++)
            {
                for (int j = 0; j < intDim.y; j++)
                {
                    int index = GetIndex(new Vector2(i, j), intDim);
                    Color applyColor2 = applyColor;
                    // Coverage is applyColor's alpha times (1 - brightness*alpha) of the stamp
                    // pixel, so dark or transparent stamp pixels get the full colour and opaque
                    // white ones get none. A stamp pixel of grayscale 0.25 and alpha 1, with
                    // applyColor alpha 1, gives 0.75.
                    applyColor2.a = applyColor.a * (1 - inputPixels[index].grayscale * inputPixels[index].a);
                    ApplyColor(pixels[index], applyColor2, out pixels[index], type);
                }
            }
            targetTexture.SetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y, pixels);
            targetTexture.Apply();
            // Released last, after the target has been written and uploaded, as in ApplyTexture.
            ReleaseResized(inputTexture, applyTex);




        }

        public static void DrawSphere(Texture2D targetTexture, float radius, Vector2 center, Color sphereColor, DrawProperties.DrawType type = DrawProperties.DrawType.Interpolate, float falloff = 0, bool antiAliased = true)
        {
            if (!targetTexture.isReadable)
            {
                Debug.Log("texture non readable");
                return;
            }
            // Bottom-left of the circle's box, taken from the radius as in DrawAngle.
            Vector2 position = center - Vector2.one * radius;
            Vector2 intPos = Vector2.zero;
            Vector2 intDim = Vector2.zero;
            // The box is 2r+1 wide rather than 2r, so it includes the one-pixel anti-aliased rim
            // that lies just outside the radius.
            if (!QuadIntersect(Vector2.zero, new Vector2(targetTexture.width, targetTexture.height), position, Vector2.one * (2 * radius + 1), out intPos, out intDim))
                return;
            var pixels = targetTexture.GetPixels((int)intPos.x, (int)intPos.y, (int)Mathf.Ceil(intDim.x), (int)Mathf.Ceil(intDim.y));
            // Circle center in block-local coordinates, so distances below are measured within the
            // block.
            Vector2 offsetPos = Vector2.one * radius - (intPos - position);
            for (int i = 0; i < Mathf.Ceil(intDim.x); i++)
            {
                for (int j = 0; j < Mathf.Ceil(intDim.y); j++)
                {
                    Vector2 tempPos = new Vector2(i, j);
                    // The index uses the clipped width, which matches the row length of the block
                    // GetPixels returned.
                    int index = GetIndex(tempPos, intDim);
                    float distanceVar = Vector2.Distance(tempPos, offsetPos);


                    // hard edge
                    if (distanceVar < radius)
                    {
                        // Strength inside the circle: 1 in the hard core and a linear ramp to 0 at
                        // the radius across the falloff band, the same formula as DrawAngle.
                        float falloffCalc;
                        //hard core
                        if (distanceVar < radius * (1 - falloff))
                        {
                            falloffCalc = 1;
                        }
                        //falloff border
                        else if (radius * (1 - falloff) <= distanceVar && distanceVar < radius)
                        {
                            // For radius 8 and falloff 0.25, the band runs from 6 to 8, and d = 7
                            // gives -7/2 + 4 = 0.5.
                            falloffCalc = -distanceVar / (radius * falloff) + (1 / falloff);
                        }
                        //outside
                        else
                        {
                            falloffCalc = 0;
                        }

                        Color applyCol = sphereColor;
                        // Strength scales only the applied alpha. With Interpolate it becomes the
                        // blend weight; with Erase it is how much alpha is removed.
                        applyCol.a = applyCol.a * falloffCalc;
                        ApplyColor(pixels[index], applyCol, out pixels[index], type);
                    }

                    
                    else if (antiAliased && distanceVar - radius <= 1)
                    {
                        // Rim pixels within one pixel outside the radius take a colour that fades
                        // from sphereColor at the edge to the existing pixel one pixel out. At d =
                        // r + 0.25 the colour is 75% sphereColor, and its alpha is blended the
                        // same way before ApplyColor.
                        float falloffFactor = Mathf.Clamp01(distanceVar - radius);

                        Color calcCol = Color.Lerp(sphereColor, pixels[index], falloffFactor);
                        ApplyColor(pixels[index], calcCol, out pixels[index], type);
                    }
                }
            }

            // The block is written back with the same rounded-up size it was read with, so the
            // array length and region agree.
            targetTexture.SetPixels((int)intPos.x, (int)intPos.y, (int)Mathf.Ceil(intDim.x), (int)Mathf.Ceil(intDim.y), pixels);
            targetTexture.Apply();
        }
        public static void DrawRectangle(Texture2D targetTexture, Vector2 RectDimension, Vector2 center, Color sphereColor, DrawProperties.DrawType type = DrawProperties.DrawType.Interpolate, float falloff = 0)
        {
            // The rectangle is given by center and size, so its corner is center minus half the
            // size.
            Vector2 position = center - RectDimension / 2f;
            Vector2 intPos = Vector2.zero;
            Vector2 intDim = Vector2.zero;
            if (!QuadIntersect(Vector2.zero, new Vector2(targetTexture.width, targetTexture.height), position, RectDimension, out intPos, out intDim))
                return;
            var pixels = targetTexture.GetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y);
            // Rectangle center in block-local coordinates, kept as floats so odd sizes center on
            // half pixels.
            Vector2 offsetPos = RectDimension / 2f - (intPos - position);
            for (int i = 0; i < intDim.x; i++)
            {
                for (int j = 0; j < intDim.y; j++)
                {
                    Vector2 tempPos = new Vector2(i, j);
                    int index = GetIndex(tempPos, intDim);
                    Vector2 temp = (tempPos - offsetPos);
                    // Absolute per-axis distances fold all four quadrants onto one, so the inside
                    // and falloff tests only need the positive half sizes.
                    temp.x = Mathf.Abs(temp.x);
                    temp.y = Mathf.Abs(temp.y);

                    // hard edge
                    if (temp.x < RectDimension.x / 2 && temp.y < RectDimension.y / 2)
                    {
                        // Normalised distance from the center to the rectangle's edge, taking the
                        // larger axis. It is 0 at the center and 1 on the border, so falloff makes
                        // rectangular rings. For a 20x10 rectangle, the offset (5,4) gives
                        // max(0.5, 0.8) = 0.8.
                        float tempFalloff = Mathf.Max(2 * temp.x / RectDimension.x, 2 * temp.y / RectDimension.y);
                        float falloffCalc;
                        //hard core
                        if (tempFalloff < 1 - falloff)
                        {
                            falloffCalc = 1;
                        }
                        //falloff border
                        else if (1 - falloff <= tempFalloff && tempFalloff < 1)
                        {
                            // Linear ramp over the outer falloff fraction. With falloff 0.4 the
                            // ramp starts at 0.6, and tempFalloff 0.8 gives -0.8/0.4 + 2.5 = 0.5.
                            // With falloff 0 every inside pixel takes the first branch.
                            falloffCalc = -tempFalloff / falloff + 1 / falloff;
                        }
                        //outside
                        else
                        {
                            falloffCalc = 0;
                        }


                        Color applyCol = sphereColor;
                        applyCol.a = applyCol.a * falloffCalc;
                        // Shape strength scales only the applied alpha before blending, as in
                        // DrawSphere.
                        ApplyColor(pixels[index], applyCol, out pixels[index], type);
                    }


                }
            }

            targetTexture.SetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y, pixels);
            targetTexture.Apply();
        }

        /// <summary>
        /// draws a line from begin to end with an specific width and custom falloff
        /// </summary>
        /// <param name="targetTexture">Texture to be drawn on</param>
        /// <param name="begin">Beginning (center) of the line in pixels</param>
        /// <param name="end">End (center) of the line in pixels</param>
        /// <param name="LineColor">Line Color</param>
        /// <param name="width">width of the line</param>
        /// <param name="type">drawing type. Erase, Replace and Interpolate</param>
        /// <param name="falloff">falloff. Has to be an input between 0 and 1</param>
        /// <remarks>run Texture2D::apply() to make changes effective</remarks>
        public static void DrawLine(Texture2D targetTexture, Vector2 begin, Vector2 end, Color LineColor, float width, DrawProperties.DrawType type = DrawProperties.DrawType.Replace, float falloff = 0, bool antiAliased = true)
        {

            // GetPixels needs a readable texture, so an unreadable target is logged and skipped.
            if (!targetTexture.isReadable)
            {
                Debug.Log("texture non readable");
                return;
            }
            // Clamping keeps the ramp formula between 0 and 1. Falloff 0 still works because
            // pixels inside the body then all take the full-strength branch.
            falloff = Mathf.Clamp01(falloff);
            Vector2 position = Vector2.zero;
            Vector2 dimension = Vector2.zero;
            // These four lines give the box of both endpoints widened by half the width. dimension
            // holds the far corner here, not a size. Begin (10,10), end (30,20) and width 4 give
            // (8,8) to (32,22), a size of 24x14.
            position.x = Mathf.Min(begin.x - width / 2, end.x - width / 2);
            position.y = Mathf.Min(begin.y - width / 2, end.y - width / 2);
            dimension.x = Mathf.Max(begin.x + width / 2, end.x + width / 2);
            dimension.y = Mathf.Max(begin.y + width / 2, end.y + width / 2);
            Vector2 intPos = Vector2.zero;
            Vector2 intDim = Vector2.zero;
            // The far corner minus the near one gives the size. QuadIntersect is symmetric, so
            // listing the line box first and the texture second gives the same clip as the other
            // methods.
            if (!QuadIntersect(position, dimension - position, Vector2.zero, new Vector2(targetTexture.width, targetTexture.height), out intPos, out intDim))
                return;


            var pixels = targetTexture.GetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y);
            //calculate relative line positions
            Vector2 pointA = begin - intPos;
            // Endpoints are moved into block-local coordinates so they can be compared directly
            // with the loop's (i, j).
            Vector2 pointB = end - intPos;
            // Unit direction of the segment. When begin equals end, normalized yields the zero
            // vector, every projection collapses onto pointA, and only the cap branch applies, so
            // a round dot is drawn.
            Vector2 tempVec = (pointB - pointA).normalized;
            //calculate line
            for (int i = 0; i < intDim.x; i++)
            {
                for (int j = 0; j < intDim.y; j++)
                {
                    Vector2 tempPos = new Vector2(i, j);
                    int index = GetIndex(tempPos, intDim);
                    // Orthogonal projection of the pixel onto the infinite line through A and B,
                    // used as the nearest point on the stroke's centerline.
                    Vector2 intersection = Vector2.Dot(tempVec, tempPos - pointA) * tempVec + pointA;


                    // A point on the line that lies inside the axis box spanned by A and B is on
                    // the segment itself. The pixel must also be within half the width plus one
                    // pixel, which covers the body and its anti-aliased band.
                    if (intersection.x <= Mathf.Max(pointA.x, pointB.x) && intersection.x >= Mathf.Min(pointA.x, pointB.x)
                        && intersection.y <= Mathf.Max(pointA.y, pointB.y) && intersection.y >= Mathf.Min(pointA.y, pointB.y)
                        && Vector2.Distance(tempPos, intersection) <= width / 2 + 1)
                    {

                        // Pixels inside half the width form the solid body. The else branch
                        // handles the one-pixel band beyond it.
                        if (Vector2.Distance(tempPos, intersection) < width / 2)
                        {
                            float distanceVar = Vector2.Distance(tempPos, intersection);

                            float falloffCalc;
                            if (distanceVar < width / 2 * (1 - falloff))
                            {
                                falloffCalc = 1;
                            }
                            else if (width / 2 * (1 - falloff) <= distanceVar && distanceVar < width / 2)
                            {
                                // The same linear ramp as DrawSphere with half the width as the
                                // radius. Width 8 and falloff 0.5 start the ramp at 2, and
                                // distance 3 gives -2/4*3 + 2 = 0.5.
                                falloffCalc = -2 / (width * falloff) * distanceVar + (1 / falloff);
                            }
                            else
                            {
                                falloffCalc = 0;
                            }

                            Color tempColor = LineColor;
                            tempColor.a = tempColor.a * falloffCalc;
                            ApplyColor(pixels[index], tempColor, out pixels[index], type);

                        }
                   
                        //anti aliased edge
                        else
                        {
                            // How far past the body edge the pixel lies, clamped to 0–1. At 0 the
                            // line colour is used unchanged; at 1 the pixel keeps its existing
                            // colour.
                            float falloffFactor = Mathf.Clamp01(Vector2.Distance(tempPos, intersection) - width / 2);
                         
                            Color calcCol = Color.Lerp(LineColor, pixels[index], falloffFactor);
                             ApplyColor(pixels[index], calcCol, out pixels[index], type);


                        }
                    }
                    

                    else if (Vector2.Distance(tempPos, pointA) < width / 2 + 1 || Vector2.Distance(tempPos, pointB) < width / 2 + 1)
                    {    //start round cap
                        // Pixels whose projection falls past either end, but which lie within half
                        // the width plus one of an endpoint, are measured from the nearer
                        // endpoint. This rounds both caps with the same body and fringe rules.
                        float distanceVar = Mathf.Min(Vector2.Distance(tempPos, pointA), Vector2.Distance(tempPos, pointB));
                        if (distanceVar < width / 2)
                        {
                            float falloffCalc;
                            if (distanceVar < width / 2 * (1 - falloff))
                            {
                                falloffCalc = 1;
                            }
                            else if (width / 2 * (1 - falloff) <= distanceVar && distanceVar < width / 2)
                            {
                                falloffCalc = -2 / (width * falloff) * distanceVar + (1 / falloff);
                            }
                            else
                            {
                                falloffCalc = 0;
                            }
                            Color tempColor = LineColor;
                            tempColor.a = tempColor.a * falloffCalc;
                            ApplyColor(pixels[index], tempColor, out pixels[index], type);
                        }
                        //anti aliased edge
                        else
                        {
                            // The cap's anti-aliased fringe uses the distance beyond half the
                            // width from the nearer endpoint, exactly as the body's fringe does.
                            float falloffFactor = Mathf.Clamp01(Mathf.Min(Vector2.Distance(tempPos, pointA), Vector2.Distance(tempPos, pointB)) - width / 2);

                            Color calcCol = Color.Lerp(LineColor, pixels[index], falloffFactor);
                            ApplyColor(pixels[index], calcCol, out pixels[index], type);


                        }
                        //end round cap
                    }
                }
            }


            // Written back over the clipped box, which includes the body, fringe and caps within
            // the texture.
            targetTexture.SetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y, pixels);
            targetTexture.Apply();
        }

        /// <summary>
        /// draws a line from begin to end with an specific width and custom falloff
        /// </summary>
        /// <param name="targetTexture">Texture to be drawn on</param>
        /// <param name="begin">Beginning (center) of the line in pixels</param>
        /// <param name="end">End (center) of the line in pixels</param>
        /// <param name="LineColor">Line Color</param>
        /// <param name="width">width of the line</param>
        /// <param name="type">drawing type. Erase, Replace and Interpolate</param>
        /// <param name="falloff">falloff. Has to be an input between 0 and 1</param>
        /// <remarks>run Texture2D::apply() to make changes effective</remarks>
        public static void DrawLineRect(Texture2D targetTexture, Vector2 begin, Vector2 end, Vector2 RectDimension, Color LineColor, DrawProperties.DrawType type = DrawProperties.DrawType.Replace, float falloff = 0, bool antiAliased = true)
        {

            // Readability is needed before any pixel access, as in DrawLine.
            if (!targetTexture.isReadable)
            {
                Debug.Log("texture non readable");
                return;
            }
            falloff = Mathf.Clamp01(falloff);
            Vector2 position = Vector2.zero;
            Vector2 dimension = Vector2.zero;
            // The box around both end rectangles is widened by the full RectDimension on each
            // side, which is twice what the end rectangles themselves need.
            position.x = Mathf.Min(begin.x - RectDimension.x, end.x - RectDimension.x);
            position.y = Mathf.Min(begin.y - RectDimension.y, end.y - RectDimension.y);
            dimension.x = Mathf.Max(begin.x + RectDimension.x, end.x + RectDimension.x);
            dimension.y = Mathf.Max(begin.y + RectDimension.y, end.y + RectDimension.y);
            Vector2 intPos = Vector2.zero;
            Vector2 intDim = Vector2.zero;
            // Clips the padded box to the texture. Only that block is read, tested and written
            // back.
            if (!QuadIntersect(position, dimension - position, Vector2.zero, new Vector2(targetTexture.width, targetTexture.height), out intPos, out intDim))
                return;


            var pixels = targetTexture.GetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y);
            //calculate relative line positions
            Vector2 pointA = begin - intPos;
            // Endpoints in block-local coordinates, so the corner and cross-product tests use the
            // loop's (i, j) directly.
            Vector2 pointB = end - intPos;
            Vector2 tempVec = (pointB - pointA).normalized;


            //rect order
            Vector3 one;
            // The four corners are picked per direction case so that the path one, two, four,
            // three runs counterclockwise around the parallelogram swept between the two end
            // rectangles. For A (0,0), B (10,10) and a 2x2 rectangle, the corners (-1,1), (1,-1),
            // (11,9), (9,11) have positive shoelace area.
            Vector3 two;
            Vector3 three;
            Vector3 four;
            if (pointA.x < pointB.x)
            {
                if (pointA.y < pointB.y)
                {
                    one = pointA + new Vector2(-RectDimension.x / 2, RectDimension.y / 2);
                    two = pointA + new Vector2(RectDimension.x / 2, -RectDimension.y / 2);
                    three = pointB + new Vector2(-RectDimension.x / 2, RectDimension.y / 2);
                    four = pointB + new Vector2(RectDimension.x / 2, -RectDimension.y / 2);
                }
                else
                {
                    one = pointB + new Vector2(-RectDimension.x / 2, -RectDimension.y / 2);
                    two = pointB + new Vector2(RectDimension.x / 2, RectDimension.y / 2);
                    three = pointA + new Vector2(-RectDimension.x / 2, -RectDimension.y / 2);
                    four = pointA + new Vector2(RectDimension.x / 2, RectDimension.y / 2);
                }


            }
            else
            {
                if (pointA.y < pointB.y)
                {
                    one = pointA + new Vector2(-RectDimension.x / 2, -RectDimension.y / 2);
                    two = pointA + new Vector2(RectDimension.x / 2, RectDimension.y / 2);
                    three = pointB + new Vector2(-RectDimension.x / 2, -RectDimension.y / 2);
                    four = pointB + new Vector2(RectDimension.x / 2, RectDimension.y / 2);
                }
                else
                {
                    one = pointB + new Vector2(-RectDimension.x / 2, RectDimension.y / 2);
                    two = pointB + new Vector2(RectDimension.x / 2, -RectDimension.y / 2);
                    three = pointA + new Vector2(-RectDimension.x / 2, RectDimension.y / 2);
                    four = pointA + new Vector2(RectDimension.x / 2, -RectDimension.y / 2);
                }
            }


            one.z = 0;
            two.z = 0;
            three.z = 0;
            four.z = 0;
            //calculate line
            for (int i = 0; i < intDim.x; i++)
            {
                for (int j = 0; j < intDim.y; j++)
                {

                    Vector2 tempPos = new Vector2(i, j);
                    int index = GetIndex(tempPos, intDim);
                    Vector2 intersection = Vector2.Dot(tempVec, tempPos - pointA) * tempVec + pointA;


                    //hard edge
                    Vector2 temp = tempPos - pointA;
                    temp.x = Mathf.Abs(temp.x);
                    temp.y = Mathf.Abs(temp.y);

                    Vector2 temp2 = tempPos - pointB;
                    temp2.x = Mathf.Abs(temp2.x);
                    temp2.y = Mathf.Abs(temp2.y);

                    // The pixel lies within either end rectangle, grown by one pixel on every
                    // side. This catches the rectangle caps and their one-pixel rim, which the
                    // swept parallelogram does not cover.
                    bool hardEdge = (temp2.x < RectDimension.x / 2 + 1 && temp2.y < RectDimension.y / 2 + 1) || (temp.x < RectDimension.x / 2 + 1 && temp.y < RectDimension.y / 2 + 1);



                    
                   Vector3 tempPos2 = new Vector3(tempPos.x, tempPos.y, 0);
                   // With counterclockwise corners, a point is strictly inside the parallelogram
                   // when it is on the left of all four edges, meaning every Cross z is positive.
                   // Points exactly on an edge fail this test.
                   bool boolCalc = Vector3.Cross(two- one, tempPos2 - one).z>0
                        && Vector3.Cross(four- two, tempPos2- two).z > 0
                        && Vector3.Cross(three - four, tempPos2 - four).z > 0
                        && Vector3.Cross(one - three, tempPos2 - three).z > 0;


                    if (tempVec.x != 0)
                    {
                        intersection.y = tempPos.x * (tempVec.y / tempVec.x) + (pointA.y - (pointA.x * (tempVec.y / tempVec.x)));
                    }

                    if (tempVec.y != 0)
                    {
                        intersection.x = pointA.x + (tempPos.y - pointA.y) * (tempVec.x / tempVec.y);
                    }


                    //falloff calculation
                    float distance =1;

                    if (boolCalc)
                    {
                        // Inside the swept body, the line colour is applied at its own alpha, with
                        // no falloff scaling.
                        Color applyCol = LineColor;
                        applyCol.a = applyCol.a * distance;
                        ApplyColor(pixels[index], applyCol, out pixels[index], type);
                    }
                    else if (hardEdge)
                    {
                        // Takes the smallest clamped overshoot past a half-dimension, over both
                        // axes of both end rectangles. It is 0 whenever the pixel is within the
                        // half-size on any one of those four measures. Half-width 2 with |dx| 2.5
                        // and |dy| 1 from A gives min(0.5, 0, …) = 0.
                        float falloffFactor2 = Mathf.Min(
                           Mathf.Clamp01(temp2.x - RectDimension.x / 2),
                            Mathf.Clamp01(temp2.y - RectDimension.y / 2),
                            Mathf.Clamp01(temp.x - RectDimension.x / 2),
                            Mathf.Clamp01(temp.y - RectDimension.y / 2)
                            );

                        if (antiAliased && falloffFactor2 > 0)
                        
                        {
                            Color applyCol = LineColor;
                            applyCol.a = applyCol.a * distance;
                            ApplyColor(pixels[index], applyCol, out pixels[index], type);
                        }
                        
                        else
                        {
     
                        // Blends the line colour toward the existing pixel by the overshoot, so 0
                        // applies LineColor unchanged and 1 leaves the pixel's own colour.
                        Color calcCol = LineColor;
                        calcCol = Color.Lerp(calcCol, pixels[index], falloffFactor2);
                        ApplyColor(pixels[index], calcCol, out pixels[index], type);
                        }
                    }
                    else if (antiAliased)
                    {
                        

                        // The two long sides of the parallelogram, one→three and two→four, which
                        // the anti-aliased fringe runs along.
                        Vector2 one2 = (Vector2)(three - one);
                        Vector2 four2 = (Vector2)(four - two);
                        // The pixel's feet on the two side lines are found by projecting onto each
                        // side's unit direction from its starting corner.
                        Vector2 contactPoint = Vector2.Dot(one2.normalized, tempPos - new Vector2(one.x,one.y)) * one2.normalized + new Vector2(one.x, one.y);
                        Vector2 contactPoint2 = Vector2.Dot(four2.normalized, tempPos - new Vector2(two.x, two.y)) * four2.normalized + new Vector2(two.x, two.y);

                        float distance2= Vector2.Distance(tempPos, contactPoint);



                        // Pixels within one pixel of side two→four are faded by their distance to
                        // it. The projection must lie strictly between the side's ends, so the
                        // fringe does not spread past the corners.
                        if (Vector2.Distance(tempPos, contactPoint2)<1)
                        {
                            
                            float distance5 = Vector2.Dot(four2.normalized, tempPos - new Vector2(two.x, two.y));
                            if (distance5 < four2.magnitude && distance5 > 0)
                            {
                                float distance3 = Vector2.Distance(tempPos, contactPoint2);
                                Color calcCol = Color.Lerp(LineColor, pixels[index], distance3);
                                ApplyColor(pixels[index], calcCol, out pixels[index], type);
                            }
                        }
                       
                        else if (distance2<1)
                        {
                            float distance5 = Vector2.Dot(one2.normalized, tempPos -new Vector2( one.x, one.y));
                            if (distance5 < one2.magnitude && distance5>0)
                            {
                                float distance3 = Vector2.Distance(tempPos,contactPoint);
                                Color calcCol = Color.Lerp(LineColor, pixels[index], distance3);
                                ApplyColor(pixels[index], calcCol, out pixels[index], type);
                            }

                            
                        }
                       
                        
                    }
                }
            }


            // Written back over the padded, clipped box; pixels that matched no branch are written
            // back unchanged.
            targetTexture.SetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y, pixels);
            targetTexture.Apply();
        }

        // textures

        /// <summary>
        /// draws a circle from center
        /// </summary>
        /// <remarks>
        /// run Texture2D::Apply to make changes effective
        /// targetTexture needs to be readable
        /// </remarks>
        public static void DrawAngle(Texture2D targetTexture, Texture2D SourceTexture, float radius, Vector2 center, Vector2 beginAngle, Vector2 endAngle, Color sphereColor, float falloff)
        {
            // Both textures must be readable and equal in size, because the source block is read
            // and the target block written at the same coordinates.
            if (!CheckTextures(targetTexture, SourceTexture))
            {
                Debug.Log("textures non valid");
                return;
            }
            Vector2 position = center - Vector2.one * radius;
            Vector2 intPos = Vector2.zero;
            Vector2 intDim = Vector2.zero;
            if (!QuadIntersect(Vector2.zero, new Vector2(targetTexture.width, targetTexture.height), position, Vector2.one * 2 * radius, out intPos, out intDim))
                return;
            // The base pixels come from SourceTexture, so the target region becomes the source's
            // pixels with the sector tinted over them, whatever the target held before.
            var pixels = SourceTexture.GetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y);
            Vector2 offsetPos = Vector2.one * radius - (intPos - position);
            for (int i = 0; i < intDim.x; i++)
            {
                for (int j = 0; j < intDim.y; j++)
                {
                    Vector2 tempPos = new Vector2(i, j);
                    int index = GetIndex(tempPos, intDim);
                    Vector3 temp = tempPos - offsetPos;
                    bool b = true;
                    
                     // The same two-half-plane sector test as the single-texture DrawAngle.
                     b = Vector3.Cross(temp, beginAngle).z < 0 && Vector3.Cross(temp, endAngle).z > 0;
                    
                    
                    if (Vector2.Distance(tempPos, offsetPos) < radius & b)
                    {
                        float distanceVar = Vector2.Distance(tempPos, offsetPos);
                        float falloffCalc;


                        if (distanceVar < radius * (1 - falloff))
                        {
                            falloffCalc = 1;
                        }
                        else if (radius * (1 - falloff) <= distanceVar && distanceVar < radius)
                        {
                            falloffCalc = -distanceVar / (radius * falloff) + (1 / falloff);
                        }
                        else
                        {
                            falloffCalc = 0;
                        }

                        var v = pixels[index].a;
                        // The tint keeps the source pixel's alpha, as in the single-texture
                        // version.
                        pixels[index] = Color.Lerp(pixels[index], sphereColor,falloffCalc*sphereColor.a);
                        pixels[index].a = v;
                  
                    }
                   
                }
            }
            // Only the clipped bounding square of the target is replaced; the rest of the target
            // keeps its own pixels.
            targetTexture.SetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y, pixels);
            targetTexture.Apply();
        }

        /// <summary>
        /// applies texture from source to target centered
        /// </summary>
        /// <remarks>run Texture2D::Apply to make changes effective</remarks>
        public static void ApplyTexture(Texture2D targetTexture, Texture2D SourceTexture, Texture2D applyTex, Vector2 center, DrawProperties.DrawType type = DrawProperties.DrawType.Replace, float scale = 1)
        {

            Texture2D inputTexture;
            if (scale != 1)
            {
                // Same shrink-only resize as the other stamp methods; the temporary texture is
                // released on every return below.
                inputTexture = ResizeTexture(applyTex, ImageFilterMode.Biliner, scale);

            }
            else
            {
                inputTexture = applyTex;
            }
            Vector2 textDim = new Vector2(inputTexture.width, inputTexture.height);

            if (!targetTexture.isReadable || !inputTexture.isReadable)
            {
                Debug.Log("texture non readable");
                ReleaseResized(inputTexture, applyTex);
                return;
            }

            Vector2 position = center - textDim * 0.5f;
            Vector2 intPos = Vector2.zero, intDim = Vector2.zero;
            if (!QuadIntersect(Vector2.zero, new Vector2(targetTexture.width, targetTexture.height), position, textDim, out intPos, out intDim))
            {
                ReleaseResized(inputTexture, applyTex);
                return;
            }

            // The base pixels come from SourceTexture, so the stamp is combined over the source
            // and the result replaces that region of the target.
            var pixels = SourceTexture.GetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y);
            Vector2 offsetPos = -(position - intPos);

            var inputPixels = inputTexture.GetPixels((int)offsetPos.x, (int)offsetPos.y, (int)intDim.x, (int)intDim.y);
            for (int i = 0; i < intDim.x; i++)
            {
                for (int j = 0; j < intDim.y; j++)
                {
                    int index = GetIndex(new Vector2(i, j), intDim);
                    ApplyColor(pixels[index], inputPixels[index], out pixels[index], type);
                }
            }
            targetTexture.SetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y, pixels);
            targetTexture.Apply();
            // The resized copy is destroyed only after its pixels have been applied to the target.
            ReleaseResized(inputTexture, applyTex);

        }
        /// <summary>
        /// Stencil stamping as in the other ApplyTextureShape, with the base taken from
        /// SourceTexture and the result written into targetTexture.
        /// </summary>
        public static void ApplyTextureShape(Texture2D targetTexture, Texture2D SourceTexture, Texture2D applyTex, Vector2 center, Color applyColor, DrawProperties.DrawType type = DrawProperties.DrawType.Interpolate, float scale = 1)
        {

            Texture2D inputTexture;
            if (scale != 1)
            {
                inputTexture = ResizeTexture(applyTex, ImageFilterMode.Biliner, scale);

            }
            else
            {
                inputTexture = applyTex;
            }
            Vector2 textDim = new Vector2(inputTexture.width, inputTexture.height);

            // Runs after resizing, so the temporary copy must be released here too.
            if (!CheckTextures(targetTexture, SourceTexture))
            {
                Debug.Log("textures non valid");
                ReleaseResized(inputTexture, applyTex);
                return;
            }

            Vector2 position = center - textDim * 0.5f;
            Vector2 intPos = Vector2.zero, intDim = Vector2.zero;
            if (!QuadIntersect(Vector2.zero, new Vector2(targetTexture.width, targetTexture.height), position, textDim, out intPos, out intDim))
            {
                ReleaseResized(inputTexture, applyTex);
                return;
            }

            var pixels = SourceTexture.GetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y);
            Vector2 offsetPos = -(position - intPos);

            var inputPixels = inputTexture.GetPixels((int)offsetPos.x, (int)offsetPos.y, (int)intDim.x, (int)intDim.y);
            for (int i = 0; i < intDim.x; i++)
            {
                for (int j = 0; j < intDim.y; j++)
                {
                    int index = GetIndex(new Vector2(i, j), intDim);
                   Color applyColor2 = applyColor;
                    // Same coverage rule: transparent or dark stencil pixels give full colour, and
                    // opaque white gives none.
                    applyColor2.a = applyColor.a * (1-inputPixels[index].grayscale*inputPixels[index].a);
                   
                    ApplyColor(pixels[index], applyColor2, out pixels[index], type);
                }
            }
            targetTexture.SetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y, pixels);
            targetTexture.Apply();
            ReleaseResized(inputTexture, applyTex);




        }


        /// <summary>
        /// draws 2D sphere to a targetTexture from a SourceTexture
        /// </summary>
        /// <remarks> run Texture2D::apply() to make changes effective</remarks>
        /// 
        public static void DrawSphere(Texture2D targetTexture, Texture2D SourceTexture, float radius, Vector2 center, Color sphereColor, DrawProperties.DrawType type = DrawProperties.DrawType.Interpolate, float falloff = 0, bool antiAliased = true)
        {
            // Source and target must match in size and be readable, since the block is copied
            // between them at the same place.
            if (!CheckTextures(targetTexture, SourceTexture))
            {
                Debug.Log("textures non valid");
                return;
            }
            Vector2 position = center - Vector2.one * radius;
            Vector2 intPos = Vector2.zero;
            Vector2 intDim = Vector2.zero;
            // The 2r+1 box includes the anti-aliased rim, as in the single-texture DrawSphere.
            if (!QuadIntersect(Vector2.zero, new Vector2(targetTexture.width, targetTexture.height), position, Vector2.one * (2 * radius + 1), out intPos, out intDim))
                return;
            // The circle is computed over the source's pixels and the result goes into the target,
            // so the target region is overwritten rather than blended onto.
            var pixels = SourceTexture.GetPixels((int)intPos.x, (int)intPos.y, (int)Mathf.Ceil(intDim.x), (int)Mathf.Ceil(intDim.y));
            Vector2 offsetPos = Vector2.one * radius - (intPos - position);
            for (int i = 0; i < Mathf.Abs(intDim.x); i++)
            {
                for (int j = 0; j < Mathf.Abs(intDim.y); j++)
                {
                    Vector2 tempPos = new Vector2(i, j);
                    int index = GetIndex(tempPos, intDim);
                    float distanceVar = Vector2.Distance(tempPos, offsetPos);


                    // hard edge
                    if (distanceVar < radius)
                    {
                        float falloffCalc;
                        //hard core
                        if (distanceVar < radius * (1 - falloff))
                        {
                            falloffCalc = 1;
                        }
                        //falloff border
                        else if (radius * (1 - falloff) <= distanceVar && distanceVar < radius)
                        {
                            falloffCalc = -distanceVar / (radius * falloff) + (1 / falloff);
                        }
                        //outside
                        else
                        {
                            falloffCalc = 0;
                        }
                        Color applyCol = sphereColor;
                        applyCol.a = applyCol.a * falloffCalc;
                        // Falloff-scaled alpha is combined with the source pixel according to the
                        // DrawType.
                        ApplyColor(pixels[index], applyCol, out pixels[index], type);
                    }

                   
                    else if (antiAliased && distanceVar - radius <= 1)
                    {
                        // One-pixel fringe that fades from sphereColor to the source pixel, as in
                        // the single-texture version.
                        float falloffFactor = Mathf.Clamp01(distanceVar - radius);

                        Color calcCol = Color.Lerp(sphereColor, pixels[index], falloffFactor);
                        ApplyColor(pixels[index], calcCol, out pixels[index], type);
                    }
                }
            }

            // Written to the target at the same origin and size as the source block that was read.
            targetTexture.SetPixels((int)intPos.x, (int)intPos.y, (int)Mathf.Ceil(intDim.x), (int)Mathf.Ceil(intDim.y), pixels);
            targetTexture.Apply();
        }

        /// <summary>
        /// draws a 2D rectangle to a target Texture from a source Texture
        /// </summary>
        /// <remarks>
        /// run Texture2D::apply() to make changes effective
        /// </remarks>
        public static void DrawRectangle(Texture2D targetTexture, Texture2D SourceTexture, Vector2 RectDimension, Vector2 center, Color sphereColor, DrawProperties.DrawType type = DrawProperties.DrawType.Interpolate, float falloff = 0)
        {
            // A size or readability mismatch is logged and aborts before any pixels are read.
            if (!CheckTextures(targetTexture, SourceTexture))
            {
                Debug.Log("textures non valid");
                return;
            }
            Vector2 position = center - RectDimension / 2f;
            Vector2 intPos = Vector2.zero;
            Vector2 intDim = Vector2.zero;
            if (!QuadIntersect(Vector2.zero, new Vector2(targetTexture.width, targetTexture.height), position, RectDimension, out intPos, out intDim))
                return;
            // The base comes from SourceTexture and the result replaces that block of the target.
            var pixels = SourceTexture.GetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y);
            Vector2 offsetPos = RectDimension / 2f - (intPos - position);
            for (int i = 0; i < intDim.x; i++)
            {
                for (int j = 0; j < intDim.y; j++)
                {
                    Vector2 tempPos = new Vector2(i, j);
                    int index = GetIndex(tempPos, intDim);
                    Vector2 temp = (tempPos - offsetPos);
                    temp.x = Mathf.Abs(temp.x);
                    temp.y = Mathf.Abs(temp.y);

                    // hard edge
                    if (temp.x < RectDimension.x / 2 && temp.y < RectDimension.y / 2)
                    {
                        // Normalised rectangular distance, 0 at the center and 1 at the edge, so
                        // falloff forms rectangular rings.
                        float tempFalloff = Mathf.Max(2 * temp.x / RectDimension.x, 2 * temp.y / RectDimension.y);
                        float falloffCalc;
                        //hard core
                        if (tempFalloff < 1 - falloff)
                        {
                            falloffCalc = 1;
                        }
                        //falloff border
                        else if (1 - falloff <= tempFalloff && tempFalloff < 1)
                        {
                            falloffCalc = -tempFalloff / falloff + 1 / falloff;
                        }
                        //outside
                        else
                        {
                            falloffCalc = 0;
                        }
                        Color applyCol = sphereColor;
                        applyCol.a = applyCol.a * falloffCalc;
                        // Pixels outside the rectangle but inside the clipped block are written
                        // back as the source had them.
                        ApplyColor(pixels[index], applyCol , out pixels[index], type);
                    }

                   
                }
            }

            targetTexture.SetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y, pixels);
            targetTexture.Apply();
        }

        /// <summary>
        /// Paintbucket tool, applies color to the layer if the targeted color is similar to selected (based on threshold)
        /// </summary>
        public static void PaintBucket(Texture2D TargetTexture, Texture2D mainTexture, Vector2 selected, float threshold, Color applyColor = default, DrawProperties.DrawType type = DrawProperties.DrawType.Erase, System.Action<Vector2, List<Vector2>,List<Vector2> > previewCallBack = null)
        {
            // Only the target's readability is checked. mainTexture is read in full and indexed
            // with the target's width, so both are expected to have the same size.
            if (!TargetTexture.isReadable)
            {
                return;
            }
            // Preview classification runs only when a callback is present, which saves the
            // neighbour tests otherwise.
            bool callbackBool = previewCallBack != null;


            // pixels is a working copy of mainTexture. It is used to test matches and is also
            // marked as filled pixels are visited. pixels2 is the target layer that receives the
            // results.
            var pixels = mainTexture.GetPixels();
            var pixels2 = TargetTexture.GetPixels();



            // Erase mode matches by colour and skips fully transparent pixels. Other modes match
            // by colour and skip pixels already exactly equal to applyColor. Those two exclusions
            // are what stop the fill from revisiting pixels.
            System.Func<Color, Color, bool> matchMethod;
            if (type == DrawProperties.DrawType.Erase)
            {
                matchMethod = (pixel, refColor) => { return MatchSelectionErase(pixel, refColor, threshold); };
            }
            else
            {
                matchMethod = (pixel, refColor) => { return MatchSelectionColored(pixel, refColor, applyColor, threshold); };
            }





            int index = GetIndex(selected, new Vector2(TargetTexture.width, TargetTexture.height));
            // The reference colour is sampled once at the clicked pixel, before any filling
            // changes the working copy.
            Color colorRef = pixels[index];

            // Seeds for the scanline fill. Each popped seed fills one whole vertical run and
            // pushes one seed per matching run in the neighbouring columns.
            Stack<Vector2> pending = new Stack<Vector2>();

            List<Vector2> previewBorder = new List<Vector2>();
            List<Vector2> previewCore = new List<Vector2>();
            pending.Push(selected);

            // The pop budget equals the texture's pixel count. It bounds the loop even if pixels
            // were somehow revisited, and if it runs out the fill stops partway.
            int iterationCount = mainTexture.width * mainTexture.height;
            while (iterationCount>0 && pending.Count != 0)
            {
                iterationCount--;

                Vector2 tempPos = pending.Pop();
                int x = (int)tempPos.x;
                int y = (int)tempPos.y;
                int index2 = GetIndex(tempPos, new Vector2(TargetTexture.width, TargetTexture.height));
                // A matching seed is a border pixel when it sits on the top or bottom row, on the
                // left column, or has any four-neighbour that fails to match; otherwise it is
                // core. Only seeds are classified, not every filled pixel.
                if (callbackBool && matchMethod.Invoke(pixels[index2], colorRef))
                {
                    // chek for core
                    if (index2 + TargetTexture.width >= pixels.Length || index2 - TargetTexture.width < 0 || tempPos.x==0 || tempPos.x==TargetTexture.width)
                    {
                        previewBorder.Add(tempPos);
                    }
                    else
                    if (!(matchMethod.Invoke(pixels[index2 + 1], colorRef)
                     && matchMethod.Invoke(pixels[index2 - 1], colorRef)
                     && matchMethod.Invoke(pixels[(index2 + TargetTexture.width)], colorRef)
                     && matchMethod.Invoke(pixels[(index2 - TargetTexture.width)], colorRef)))
                    {
                        previewBorder.Add(tempPos);
                    }
                    else
                    {
                        previewCore.Add(tempPos);
                    }
                }

          
                // Walks down the column to the lowest matching pixel. Post-decrement makes y end
                // one below that row, and the y >= 0 test short-circuits before index2 could be
                // read at a negative row.
                while (y-- >= 0 && matchMethod.Invoke(pixels[index2], colorRef))
                {
                    index2 -= TargetTexture.width;
                }
                // Steps back up to the lowest matching row. y then sits one below it, so the y++
                // in the next loop condition keeps y equal to index2's row inside the body.
                index2 += TargetTexture.width;
                y++;
                bool reachLeft = false;
                bool reachRight = false;

                // Fills upward while pixels match. The condition checks the previous row against
                // height - 1, so the top row can still be filled and nothing above it is read.
                while (y++ < TargetTexture.height - 1 && matchMethod.Invoke(pixels[index2], colorRef))
                {
                    // In Erase mode, zeroing alpha in the working copy marks the pixel as visited.
                    // MatchSelectionErase rejects alpha 0, so in Erase mode a filled pixel never
                    // matches again. In other modes the pixel takes on the applied colour, which
                    // MatchSelectionColored rejects when it equals applyColor exactly.
                    if (type == DrawProperties.DrawType.Erase) pixels[index2].a = 0;
                    ApplyColor(pixels[index2],applyColor,out pixels[index2],type);

                    // The layer pixel is replaced by the colour computed from the main texture,
                    // not blended with what the layer held. In Erase mode the alpha was already
                    // zeroed, so the layer gets the main texture's RGB with alpha 0.
                    pixels2[index2] = pixels[index2];
                    if (type != DrawProperties.DrawType.Erase) pixels[index2] = applyColor;


                    // Scanline seeding: one seed is pushed at the start of each matching run in
                    // the left column. reachLeft resets on a non-match, so left rows 3–4 matching,
                    // 5 failing and 6 matching push seeds at rows 3 and 6.
                    if (x > 0)
                    {
                        if (matchMethod.Invoke(pixels[index2 - 1], colorRef))
                        {
                            if (!reachLeft)
                            {
                                pending.Push(new Vector2(x - 1, y));
                                reachLeft = true;
                            }
                        }
                        else if (reachLeft)
                        {
                            reachLeft = false;
                        }
                    }
                    // The same seeding for the right column. The width - 1 bound keeps index2 + 1
                    // from wrapping into the next row.
                    if (x < TargetTexture.width - 1)
                    {
                        if (matchMethod.Invoke(pixels[index2 + 1], colorRef))
                        {
                            if (!reachRight)
                            {
                                pending.Push(new Vector2(x + 1, y));
                                reachRight = true;
                            }
                        }
                        else if (reachRight)
                        {
                            reachRight = false;
                        }
                    }
                    // Moves to the next row up, matching the y++ in the loop condition.
                    index2 += TargetTexture.width;
                }
            }
            if (iterationCount <=0)
            {
                Debug.Log("second loop issue");
            }
            // The whole layer is written once after the fill, including pixels the fill never
            // touched.
            TargetTexture.SetPixels(pixels2);
            TargetTexture.Apply();
            if (callbackBool)
            {
                // The preview receives the texture size plus the border and core seed positions
                // gathered during the fill.
                previewCallBack.Invoke(new Vector2(TargetTexture.width, TargetTexture.height), previewBorder, previewCore);
            }

        }

        /// <summary>
        /// erases background based on the alpha and given color
        /// </summary>
        public static void BackGroundEraserLayer(Texture2D targetTexture, Texture2D SourceTexture, Color erasedColor, float threshold, System.Action<Vector2, List<Vector2>, List<Vector2>> previewCallBack = null)
        {
            // Builds a full-texture mask from colour alone, with no flood fill, so every matching
            // pixel is removed regardless of whether it connects to the others.
            bool callbackBool = previewCallBack != null;
            List<Vector2> previewBorder = new List<Vector2>();
            List<Vector2> previewCore = new List<Vector2>();


            // Source pixels are matched and the target receives the mask. Both arrays use the
            // target's width, so the sizes must match.
            var pixels = SourceTexture.GetPixels();
            var pixels2 = targetTexture.GetPixels();


            for (int i = pixels.Length - 1; i >= 0; i--)
            {

                // Converts the flat index back to coordinates; with width 100, index 250 becomes
                // (50,2).
                Vector2 tempPos = new Vector2(i % targetTexture.width, i / targetTexture.width);

                // Border or core classification for the preview, with the same edge rules as
                // PaintBucket but applied to every matching pixel.
                if (callbackBool && MatchSelectionErase(pixels[i], erasedColor, threshold))
                {
                    if (i + targetTexture.width >= pixels.Length || i - targetTexture.width < 0 || tempPos.x == 0 || tempPos.x == targetTexture.width)
                    {
                        previewBorder.Add(tempPos);
                    }
                    else
                    if (!(MatchSelectionErase(pixels[i +1 ], erasedColor, threshold)
                     && MatchSelectionErase(pixels[i - 1], erasedColor, threshold)
                     && MatchSelectionErase(pixels[(i + targetTexture.width)], erasedColor, threshold)
                     && MatchSelectionErase(pixels[(i - targetTexture.width)], erasedColor, threshold)))
                    {
                        previewBorder.Add(tempPos);
                    }
                    else
                    {
                        previewCore.Add(tempPos);
                    }
                }

                // Every target pixel is overwritten: clear where the source is non-transparent and
                // within threshold of erasedColor, white elsewhere. The target's previous contents
                // do not survive.
                if (MatchSelectionErase(pixels[i], erasedColor, threshold))
                {
                    pixels2[i] = Color.clear;
                }
                else
                {
                    pixels2[i] = Color.white;
                }
            }
            targetTexture.SetPixels(pixels2);
            targetTexture.Apply();
            if (callbackBool)
            {
                // Reports the texture size and the classified pixel lists once the mask has been
                // uploaded.
                previewCallBack.Invoke(new Vector2(targetTexture.width, targetTexture.height) , previewBorder, previewCore);
            }
        }

        /// <summary>
        /// wand tool, deletes using threshold color
        /// </summary>
        public static void MagicWandEraser(Texture2D TargetTexture, Texture2D mainTexture, Vector2 selected, float threshold, System.Action<Vector2, List<Vector2>, List<Vector2>> previewCallBack = null)
        {
            if (!TargetTexture.isReadable)
            {
                return;
            }
            // As in PaintBucket, the preview lists are only filled when a callback is given.
            bool callbackBool = previewCallBack != null;


            // pixels is a working copy of mainTexture, used for matching and visit marking, and it
            // is indexed with the target's width. The target is rebuilt as a mask rather than
            // edited.
            var pixels = mainTexture.GetPixels();
            var pixels2 = TargetTexture.GetPixels();

            int index = GetIndex(selected, new Vector2(TargetTexture.width, TargetTexture.height));
            // Reference colour at the clicked pixel, sampled before any pixel is marked.
            Color colorRef = pixels[index];

            Stack<Vector2> pending = new Stack<Vector2>();

            List<Vector2> previewBorder = new List<Vector2>();
            List<Vector2> previewCore = new List<Vector2>();
            pending.Push(selected);

            // The pop budget equals the pixel count, as in PaintBucket.
            int iterationCount = mainTexture.width * mainTexture.height;

            //clear layer
            for (int s = pixels2.Length - 1; s >= 0; s--)
            {
                // The mask starts all white, so after the fill only the connected matching region
                // is clear.
                pixels2[s] = Color.white;
            }

            while (iterationCount > 0 && pending.Count != 0)
            {
                iterationCount--;

                Vector2 tempPos = pending.Pop();
                int x = (int)tempPos.x;
                int y = (int)tempPos.y;
                int index2 = GetIndex(tempPos, new Vector2(TargetTexture.width, TargetTexture.height));
                // Border or core classification of each seed for the preview, using the same rules
                // as PaintBucket.
                if (callbackBool && MatchSelectionErase(pixels[index2], colorRef, threshold))
                {
                    // chek for core
                    if (index2 + TargetTexture.width >= pixels.Length || index2 - TargetTexture.width < 0 || tempPos.x == 0 || tempPos.x == TargetTexture.width)
                    {
                        previewBorder.Add(tempPos);
                    }
                    else
                    if (!(MatchSelectionErase(pixels[index2 + 1], colorRef, threshold)
                     && MatchSelectionErase(pixels[index2 - 1], colorRef, threshold)
                     && MatchSelectionErase(pixels[(index2 + TargetTexture.width)], colorRef, threshold)
                     && MatchSelectionErase(pixels[(index2 - TargetTexture.width)], colorRef, threshold)))
                    {
                        previewBorder.Add(tempPos);
                    }
                    else
                    {
                        previewCore.Add(tempPos);
                    }
                }


                // Same scanline walk as PaintBucket: go down to the lowest matching row, then fill
                // upward.
                while (y-- >= 0 && MatchSelectionErase(pixels[index2], colorRef, threshold))
                {
                    index2 -= TargetTexture.width;
                }
                index2 += TargetTexture.width;
                y++;
                bool reachLeft = false;
                bool reachRight = false;

                while (y++ < TargetTexture.height - 1 && MatchSelectionErase(pixels[index2], colorRef, threshold))
                {
                    // Zeroing alpha in the working copy marks the pixel as visited, because
                    // MatchSelectionErase rejects alpha 0.
                    pixels[index2].a = 0;
                    // Filled pixels become clear in the mask, and everything left white is outside
                    // the selection.
                    pixels2[index2] = Color.clear;

                    // Pushes one seed per matching run in each neighbouring column, with the same
                    // reachLeft and reachRight logic as PaintBucket.
                    if (x > 0)
                    {
                        if (MatchSelectionErase(pixels[index2 - 1], colorRef, threshold))
                        {
                            if (!reachLeft)
                            {
                                pending.Push(new Vector2(x - 1, y));
                                reachLeft = true;
                            }
                        }
                        else if (reachLeft)
                        {
                            reachLeft = false;
                        }
                    }
                    if (x < TargetTexture.width - 1)
                    {
                        if (MatchSelectionErase(pixels[index2 + 1], colorRef, threshold))
                        {
                            if (!reachRight)
                            {
                                pending.Push(new Vector2(x + 1, y));
                                reachRight = true;
                            }
                        }
                        else if (reachRight)
                        {
                            reachRight = false;
                        }
                    }
                    index2 += TargetTexture.width;
                }
            }
            if (iterationCount <= 0)
            {
                Debug.Log("second loop issue");
            }
            // Only the mask is written; mainTexture is never modified, since the marks went into
            // the array copy.
            TargetTexture.SetPixels(pixels2);
            TargetTexture.Apply();
            if (callbackBool)
            {
                // Reports the size and the seed classification after the mask is uploaded.
                previewCallBack.Invoke(new Vector2(TargetTexture.width, TargetTexture.height), previewBorder, previewCore);
            }
        }


        /// <summary>
        /// highlights texture based on the alpha (darkens the core of the texture)
        /// </summary>
        /// <remarks>
        /// can be used for selections or for outlines but not efficient for big textures
        /// </remarks>
        public static void HighlightTexture(Texture2D targetTexture, Texture2D sourceTexture, Color Border, Color Core)
        {
            var pixels = sourceTexture.GetPixels();
            var pixels2 = targetTexture.GetPixels();
            // Neighbour lookups use the source width on both arrays, so differing sizes are
            // rejected before the loop.
            if (sourceTexture.height != targetTexture.height || sourceTexture.width != targetTexture.width)
            {
                Debug.Log("size difference");
                return;
            }
            int width = sourceTexture.width;
            for (int i = pixels.Length - 1; i >= 0; i--)
            {
                // Fully transparent source pixels make the target pixel transparent but leave its
                // RGB as it was.
                if (pixels[i].a == 0)
                {
                    pixels2[i].a = 0;
                }
                else
                {
                    // Rows are width apart in the flat array, so upper and lower are the vertical
                    // neighbours. Indices outside the array mean the pixel is on the top or bottom
                    // row and counts as border.
                    int upper = i + width;
                    int lower = i - width;
                    bool isBorder = false;
                    if (upper >= pixels.Length)
                    {
                        isBorder = true;
                    }
                    else
                    {
                        isBorder = isBorder || pixels[upper].a == 0;
                    }
                    if (lower < 0)
                    {
                        isBorder = true;
                    }
                    else
                    {
                        isBorder = isBorder || pixels[lower].a == 0;
                    }
                    // A pixel in the rightmost column has no right neighbour and counts as border;
                    // with width 10, index 19 is such a pixel.
                    if (i % width == width - 1)
                    {
                        isBorder = true;
                    }
                    else
                    {
                        isBorder = isBorder || pixels[i + 1].a == 0;
                    }
                    // The leftmost column counts as border too, so an opaque shape touching the
                    // texture edge is outlined there.
                    if (i % width == 0)
                    {
                        isBorder = true;
                    }
                    else
                    {
                        isBorder = isBorder || pixels[i - 1].a == 0;
                    }
                    // Opaque pixels with any transparent four-neighbour, or on the texture edge,
                    // take Border; the rest take Core.
                    if (isBorder)
                    {
                        pixels2[i] = Border;
                    }
                    else
                    {
                        pixels2[i] = Core;
                    }
                }


            }
            targetTexture.SetPixels(pixels2);
            targetTexture.Apply();
        }

        /// <summary>
        /// applies mask to texture (alpha mask)
        /// </summary>
        /// <remarks>
        /// not efficinet for massive textures
        /// </remarks>
        public static void ApplyMaskTransparency(Texture2D TargetTexture, Texture2D Mask)
        {
            var pixels = TargetTexture.GetPixels32();

            var pixels2 = Mask.GetPixels32();
            // Pixel counts and widths must both match so that index i is the same pixel in the
            // mask and the target.
            if (pixels.Length != pixels2.Length || Mask.width != TargetTexture.width)
            {
                Debug.Log("mask wrong size");
                return;
            }
            for (int i = pixels.Length - 1; i >= 0; i--)
            {

                // The result alpha is the smaller of the mask alpha and the target alpha, so the
                // mask can only make pixels more transparent.
                int alpha = Mathf.Min(((int)pixels2[i].a), ((int)pixels[i].a));
                // Partially transparent results are pulled toward white in proportion to
                // transparency. Alpha 128 gives about half white, and alpha 255 keeps the colour
                // unchanged.
                pixels[i]= Color32.Lerp(new Color32(255, 255, 255, 255), pixels[i], ((float)alpha)/255);
                pixels[i].a = (byte)alpha;
            }
            TargetTexture.SetPixels32(pixels);
            TargetTexture.Apply();
        }

        /// <summary>
        /// The same alpha masking as ApplyMaskTransparency, limited to a clipped rectangle given by
        /// center and size and computed in float colours.
        /// </summary>
        public static void ApplyMaskTransparencyPartial(Texture2D TargetTexture, Texture2D Mask, Vector2 RectDimension, Vector2 Center)
        {
            Vector2 position = Center - RectDimension / 2f;
            Vector2 intPos = Vector2.zero;
            Vector2 intDim = Vector2.zero;
            if (!QuadIntersect(Vector2.zero, new Vector2(TargetTexture.width, TargetTexture.height), position, RectDimension, out intPos, out intDim))
                return;


            var pixels = TargetTexture.GetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y);

            var pixels2 = Mask.GetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y);
            // Both blocks come from the same rectangle, so the length check is mainly a backstop;
            // the width comparison requires matching texture widths.
            if (pixels.Length != pixels2.Length || Mask.width != TargetTexture.width)
            {
                Debug.Log("mask wrong size");
                return;
            }

            for (int i = pixels.Length - 1; i >= 0; i--)
            {
                // The smaller alpha wins, as in the whole-texture version.
                float alpha = Mathf.Min(pixels2[i].a, pixels[i].a);

                // Transparency is washed toward white in the same way, with alpha already in the
                // 0–1 range.
                pixels[i] = Color.Lerp(Color.white, pixels[i], alpha);
                pixels[i].a = alpha;
            }
            TargetTexture.SetPixels((int)intPos.x, (int)intPos.y, (int)intDim.x, (int)intDim.y, pixels);
            TargetTexture.Apply();
        }

        /// <summary>
        /// Applies mask (colored mask) to Texture. Removes transparency based on alpha of the mask
        /// </summary>
        public static void ApplyMaskColored(Texture2D TargetTexure, Texture2D Mask, Color color)
        {

            var pixels = TargetTexure.GetPixels32();

            var pixels2 = Mask.GetPixels32();
            // Sizes must agree for flat indices to address the same pixel in both textures.
            if (pixels.Length != pixels2.Length || Mask.width != TargetTexure.width)
            {
                Debug.Log("mask wrong size");
                return;
            }

            for (int i = pixels.Length - 1; i >= 0; i--)
            {
                // Only fully opaque mask pixels (alpha 255) are painted. Any partially transparent
                // mask pixel leaves the target pixel as it was.
                if (pixels2[i].a == 255)
                {
                    // Converting to Color32 quantizes the colour to bytes, so the stored value can
                    // differ slightly from color.
                    pixels[i] = (Color32)color;
                }

            }
            TargetTexure.SetPixels32(pixels);
            TargetTexure.Apply();
        }



        /// <summary>
        /// may contain errors
        /// </summary>
        public static Texture2D ResizeTexture(Texture2D pSource, ImageFilterMode pFilterMode, float pScale)
        {
            // For scales of 1 or more the method returns a new RGBA32 copy at the source's size
            // rather than enlarging. The caller owns the result in both branches.
            if (pScale >= 1)
            {
                Texture2D tex2 = new Texture2D(pSource.width, pSource.height, TextureFormat.RGBA32, false);
                var pixels = pSource.GetPixels32(0);
                tex2.SetPixels32(pixels);
                tex2.Apply();
                return tex2;
            }
            else
            {
                //*** Variables
                int i;

                //*** Get All the source pixels
                Color32[] aSourceColor = pSource.GetPixels32(0);
                Vector2 vSourceSize = new Vector2(pSource.width, pSource.height);

                //*** Calculate New Size
                float xWidth = (Mathf.RoundToInt((pSource.width) * pScale));
                float xHeight = (Mathf.RoundToInt((pSource.height) * pScale));

                //*** Make New
                Texture2D oNewTex = new Texture2D((int)xWidth, (int)xHeight, TextureFormat.RGBA32, false);
                Texture2D stockTex = new Texture2D(pSource.width, pSource.height, TextureFormat.RGBA32, false);

                //*** Make destination array
                int xLength = (int)xWidth * (int)xHeight;
                Color[] aColor = new Color[xLength];

                // Number of source pixels per destination pixel on each axis; 100 to 30 gives
                // about 3.33, which sets the footprint for the Average filter.
                Vector2 vPixelSize = new Vector2(vSourceSize.x / xWidth, vSourceSize.y / xHeight);

                //*** Loop through destination pixels and proces
                Vector2 vCenter = new Vector2();
                for (i = 0; i < xLength; i++)
                {
                    //*** Figure out x&y
                    float xX = (float)i % xWidth;
                    float xY = Mathf.Floor((float)i / xWidth);

                    //*** Calculate Center
                    vCenter.x = (xX / xWidth) * vSourceSize.x;
                    vCenter.y = (xY / xHeight) * vSourceSize.y;

                    //*** Do Based on mode
                    //*** Nearest neighbour (testing)
                    if (pFilterMode == ImageFilterMode.Nearest)
                    {

                        //*** Nearest neighbour (testing)
                        vCenter.x = Mathf.Round(vCenter.x);
                        // Nearest rounds to the closest source pixel and copies it without
                        // blending.
                        vCenter.y = Mathf.Round(vCenter.y);

                        //*** Calculate source index
                        int xSourceIndex = (int)((vCenter.y * vSourceSize.x) + vCenter.x);

                        //*** Copy Pixel
                        aColor[i] = aSourceColor[xSourceIndex];
                    }

                    //*** Bilinear
                    else if (pFilterMode == ImageFilterMode.Biliner)
                    {

                        //*** Get Ratios
                        float xRatioX = vCenter.x - Mathf.Floor(vCenter.x);
                        // The fractional parts are the bilinear weights. A source x of 50.4
                        // weights column 51 by 0.4 and column 50 by 0.6.
                        float xRatioY = vCenter.y - Mathf.Floor(vCenter.y);

                        //*** Get Pixel index's
                        int xIndexTL = (int)((Mathf.Floor(vCenter.y) * vSourceSize.x) + Mathf.Floor(vCenter.x));
                        // The four indices are the surrounding source pixels, built from floor and
                        // ceiling of each coordinate. On an integer coordinate, floor and ceiling
                        // coincide and the pixel is copied exactly.
                        int xIndexTR = (int)((Mathf.Floor(vCenter.y) * vSourceSize.x) + Mathf.Ceil(vCenter.x));
                        int xIndexBL = (int)((Mathf.Ceil(vCenter.y) * vSourceSize.x) + Mathf.Floor(vCenter.x));
                        int xIndexBR = (int)((Mathf.Ceil(vCenter.y) * vSourceSize.x) + Mathf.Ceil(vCenter.x));

                        //*** Calculate Color
                        aColor[i] = Color.Lerp(
                                                Color.Lerp(aSourceColor[xIndexTL], aSourceColor[xIndexTR], xRatioX),
                                                Color.Lerp(aSourceColor[xIndexBL], aSourceColor[xIndexBR], xRatioX),
                                                xRatioY
                                              );
                    }

                    //*** Average
                    else if (pFilterMode == ImageFilterMode.Average)
                    {

                        //*** Calculate grid around point
                        int xXFrom = (int)Mathf.Max(Mathf.Floor(vCenter.x - (vPixelSize.x * 0.5f)), 0);
                        // The footprint spans half a destination pixel on each side, clamped to
                        // the source bounds. Center x 50 with a footprint of 3.33 covers columns
                        // 48 through 51.
                        int xXTo = (int)Mathf.Min(Mathf.Ceil(vCenter.x + (vPixelSize.x * 0.5f)), vSourceSize.x);
                        int xYFrom = (int)Mathf.Max(Mathf.Floor(vCenter.y - (vPixelSize.y * 0.5f)), 0);
                        int xYTo = (int)Mathf.Min(Mathf.Ceil(vCenter.y + (vPixelSize.y * 0.5f)), vSourceSize.y);

                        //*** Loop and accumulate
                        Vector4 oColorTotal = new Vector4();
                        Color oColorTemp;
                        // Counts the summed pixels, and the sum divided by this count is the
                        // average. The Vector4 result converts back to a Color on assignment.
                        float xGridCount = 0;
                        for (int iy = xYFrom; iy < xYTo; iy++)
                        {
                            for (int ix = xXFrom; ix < xXTo; ix++)
                            {

                                //*** Get Color
                                oColorTemp = aSourceColor[(int)(((float)iy * vSourceSize.x) + ix)];

                                //*** Sum
                                oColorTotal += new Vector4(oColorTemp.r, oColorTemp.g, oColorTemp.b, oColorTemp.a);

                                //*** Increase grid count
                                xGridCount++;
                            }
                        }


                        //*** Average Color

                        aColor[i] = oColorTotal / xGridCount;

                    }
                }

                //*** Set Pixels
                stockTex.SetPixels32(aSourceColor);
                UnityEngine.Object.DestroyImmediate(stockTex);
                // Filtered float colours are written into the new texture, and Apply uploads them
                // before it is returned.
                oNewTex.SetPixels(aColor);
                oNewTex.Apply();

                //*** Return
                aSourceColor = null;
                aColor = null;
                GameManager.CleanMemory();
                // Callers in this class destroy the returned texture through ReleaseResized once
                // they have read its pixels.
                return oNewTex;
            }

        }

        /// <summary>
        /// Selects the sampling branch in ResizeTexture. Every call inside this class passes
        /// Biliner.
        /// </summary>
        public enum ImageFilterMode : int
        {
            Nearest = 0,
            Biliner = 1,
            Average = 2
        }

        /// <summary>
        /// Rectangles are given as bottom-left corner plus size. On overlap, the result is the
        /// shared rectangle with its size rounded up, so casting the corner down to int still
        /// covers the fractional edges.
        /// </summary>
        public static bool QuadIntersect(Vector2 pos1, Vector2 dim1, Vector2 pos2, Vector2 dim2, out Vector2 posInt, out Vector2 dimInt)
        {
            // Two ranges overlap when twice the distance between their centers is at most the sum
            // of their lengths. Because the test uses <=, touching edges count and produce a zero
            // size.
            if(Mathf.Abs(pos1.x+dim1.x/2-(pos2.x+dim2.x/2))*2<= dim1.x+dim2.x
                && Mathf.Abs(pos1.y + dim1.y / 2 - (pos2.y + dim2.y / 2)) * 2 <= dim1.y + dim2.y)
            {
                Vector2 leftCorner = Vector2.zero;
                leftCorner.x = Mathf.Max(pos1.x, pos2.x);
                leftCorner.y = Mathf.Max(pos1.y, pos2.y);

                Vector2 doubleCo = Vector2.zero;
                // Far corner of the overlap. For (0,0) size 100 and (90,-5) size 20, the overlap
                // runs from (90,0) to (100,15), a size of 10x15.
                doubleCo.x = Mathf.Min(pos1.x+dim1.x, pos2.x+dim2.x);
                doubleCo.y = Mathf.Min(pos1.y+dim1.y, pos2.y+dim2.y);


                posInt = leftCorner;
                dimInt = doubleCo - leftCorner;
                // Rounding up means a start of 89.5 and a size of 10.5 give 11 pixels. The caller
                // truncates the start to 89, so the block still reaches column 100.
                dimInt.x = Mathf.Ceil(dimInt.x);
                dimInt.y = Mathf.Ceil(dimInt.y);
                return true;

            }

            else
            {
                
                // Zeroed outputs keep the out parameters assigned; callers return as soon as this
                // method gives false.
                posInt = Vector2.zero;
                dimInt = Vector2.zero;
                return false;
            }


        }


        /// <summary>
        /// Row-major index y*width + x after truncating both coordinates. It matches GetPixels' row
        /// order, so with width 20 the position (3,2) maps to 43. No bounds are checked.
        /// </summary>
        public static int GetIndex(Vector2 pos, Vector2 dimension)
        {
            return ((int)dimension.x) * ((int)pos.y) + (int)pos.x;
        }

        public static Color EyeDropSelection(Texture2D targetTexture, Vector2 selected)
        {
            // Coordinates are truncated to whole pixels, so any point inside a pixel's square
            // selects that pixel.
            return targetTexture.GetPixel((int)selected.x, (int)selected.y);
        }

        // auxiliary functions
        static bool MatchSelectionErase(Color col, Color colorRef , float threshold)
        {
            // A match needs a non-transparent pixel and each of R, G and B within threshold of the
            // reference; the reference's alpha is ignored. With threshold 0.1 and reference red
            // 0.5, red must lie between 0.4 and 0.6.
            threshold =Mathf.Clamp01(threshold);
            return (col.a > 0) && (Check(col.b,colorRef.b,threshold)) && (Check(col.r,colorRef.r, threshold)) && (Check(col.g,colorRef.g, threshold));
        }
        /// <summary>
        /// Colour match for filling: R, G and B must be within threshold of the reference. A pixel
        /// equal to the applied colour, as Color's != operator judges it, is excluded so filled
        /// pixels are not matched again. Alpha is not checked, so transparent pixels can match.
        /// </summary>
        static bool MatchSelectionColored(Color col,Color colorRef, Color colorApplied ,float threshold)
        {
            threshold = Mathf.Clamp01(threshold);
            return col!=colorApplied && (Check(col.b, colorRef.b, threshold)) && (Check(col.r, colorRef.r, threshold)) && (Check(col.g, colorRef.g, threshold));
        }
        static bool Check(float value, float target, float threshold)
        {
            // The threshold is inclusive, so a difference exactly equal to it still matches.
            return Mathf.Abs(target - value) <= threshold;
        }

        /// <summary>
        /// Combines one pixel. Erase keeps RGB and scales alpha by (1 - applied alpha), so 0.8
        /// under 0.5 becomes 0.4. Interpolate blends toward the applied colour by its alpha and
        /// keeps the larger of the two alphas. Replace copies the applied colour including its
        /// alpha. A type matching none of these cases leaves the base unchanged.
        /// </summary>
        private static void ApplyColor(Color baseColor, Color applyColor,out Color result ,DrawProperties.DrawType type)
        {
            Color temp = baseColor;
            switch (type)
            {
                case DrawProperties.DrawType.Erase:
                    {
                        temp.a = baseColor.a * (1-applyColor.a);
                        break;
                    }
                case DrawProperties.DrawType.Interpolate:
                    {
                        temp = Color.Lerp(baseColor, applyColor, applyColor.a);
                        // Alpha never drops under Interpolate. A base alpha of 0.2 blended with an
                        // applied alpha of 0.6 ends at 0.6 rather than the blended value.
                        temp.a = Mathf.Max(baseColor.a, applyColor.a);
                        break;
                    }

                case DrawProperties.DrawType.Replace:
                    {
                        temp = applyColor;
                        break;
                    }
            }
            result = temp;
        }
        /// <summary>
        /// Same combination rules as the Color overload, but the result is converted to Color32, so
        /// it is rounded to bytes. Color32 inputs convert implicitly to Color when passed in.
        /// </summary>
        private static void ApplyColor(Color baseColor, Color applyColor, out Color32  result, DrawProperties.DrawType type)
        {
            Color temp = baseColor;
            switch (type)
            {
                case DrawProperties.DrawType.Erase:
                    {
                        temp.a = baseColor.a * (1 - applyColor.a);
                        break;
                    }
                case DrawProperties.DrawType.Interpolate:
                    {
                        temp = Color.Lerp(baseColor, applyColor, applyColor.a);
                        temp.a = Mathf.Max(baseColor.a, applyColor.a);
                        break;
                    }

                case DrawProperties.DrawType.Replace:
                    {
                        temp = applyColor;
                        break;
                    }
            }
            result = temp;
        }
        /// <summary>
        /// Destroys the texture only when it differs from the caller's, so an unscaled stamp, which
        /// is the caller's own texture, is never destroyed.
        /// </summary>
        private static void ReleaseResized(Texture2D inputTexture, Texture2D applyTex)
        {
            if (inputTexture != applyTex)
            {
                UnityEngine.Object.DestroyImmediate(inputTexture);
            }
        }
        private static bool CheckTexture(Texture2D texture)
        {
            return texture.isReadable;
        }
        /// <summary>
        /// Symmetric in its two arguments. It requires equal width and height and both textures to
        /// be readable, which the source-based overloads need because they read and write at the
        /// same coordinates.
        /// </summary>
        private static bool CheckTextures(Texture2D source, Texture2D target)
        {
            return source.width == target.width && source.height == target.height && source.isReadable && target.isReadable;
        }



    }
}
