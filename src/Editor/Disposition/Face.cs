using UnityEngine;
using System;

namespace PELVOTIX.Editor.Disposition {

    [Serializable]
    public class Face {
        private int id = -1;
        
        // Contains the references to the four segments
        public Segment up, left, bottom, right;

        /* PUBLIC GETTERS */
        public int Id { set { id = value; } get { return id; } }

        public Segment Up { get { return up; } set { up = value; } }
        public Segment Left { get { return left; } set { left = value; } }
        public Segment Bottom { get { return bottom; } set { bottom = value; } }
        public Segment Right { get { return right; } set { right = value; } }
        
        /// <summary>
        /// Height and width come from segment lengths, so they assume an axis-aligned rectangle.
        /// </summary>
        public float Height { get { return Left.Length; } }
        public float Width { get { return Up.Length; } }
        /// <summary>Returns the global center position of a frame</summary>
        public Vector3 Center { get { return (Up.V1.Position + Up.V2.Position + Bottom.V1.Position + Bottom.V2.Position) * 0.25f; } }



        ///////////////////////////////////
        //          CONSTRUCTORS         //
        ///////////////////////////////////

        /// <summary>Empty constructor</summary>
        public Face() {}

        /// <summary>Copy constructor</summary>
        public Face(Face f) {
            Bottom = new Segment(f.Bottom);
            Up = new Segment(f.Up);
            Left = new Segment(f.Left);
            Right = new Segment(f.Right);
        }

        /// <summary>Constructor using 4 segments as their references</summary>
        public Face(Segment up, Segment left, Segment bottom, Segment right){
            this.Up = up;
            this.Left = left;
            this.Bottom = bottom;
            this.Right = right;
        }
        
        /// <summary>Init all segments (Useless right now because of serialization limitations</summary>
        public void Init() {
            up.Init();
            Left.Init();
            Right.Init();
            Bottom.Init();
        }

        /// <summary>Split horizontally a face into n parts</summary>
        /// <param name="f">The splitted face</param>
        /// <param name="n">The amonut of parts it will be split</param>
        /// <returns>List of faces (each a horizontal depiction of the original)</returns>
        public static Face[] NSplitH(Face f, int n) {
            Segment[] tops = Segment.NSplit(f.up, n);
            Segment[] bottoms = Segment.NSplit(f.bottom, n);
            Face[] leftFaces = new Face[n];

            // The original face is reused as the first part; only its right side is replaced, and
            // the old right goes to the last part.
            leftFaces[0] = f;
            Segment leftRight = f.right;
            f.right = new Segment(tops[0].V2, bottoms[0].V2);
            
            for(int i = 1; i < n - 1; i++) {
                Segment left = new Segment(tops[i].V1, bottoms[i].V1);
                Segment right = new Segment(tops[i].V2, bottoms[i].V2);

                leftFaces[i] = new Face(tops[i], left, bottoms[i], right);
            }
            // With n of 1 the face comes back with its right replaced by the split top and bottom
            // ends.
            if(n > 1) {
                Segment left = new Segment(tops[n-1].V1, bottoms[n-1].V1);
                leftFaces[n - 1] = new Face(tops[n-1], left, bottoms[n-1], leftRight);
            }

            return leftFaces;
        }

        /// <summary>Split a face vertically into n parts</summary>
        /// <param name="f">The splitted face</param>
        /// <param name="n">The amonut of parts it will be split</param>
        /// <returns>List of faces (each a vertical depiction of the original)</returns>
        public static Face[] NSplitV(Face f, int n) {
            Segment[] lefts = Segment.NSplit(f.left, n);
            Segment[] rights = Segment.NSplit(f.right, n);
            Face[] topFaces = new Face[n];

            topFaces[0] = f;
            
            // With n below 2 the face is returned unchanged, before its bottom is touched.
            if(n < 2) return topFaces;
            
            // The old bottom is kept for the last part, and the first part gets a new bottom
            // through the first split points.
            Segment topBottom = f.bottom;
            // Inverting f's bottom vertices to match first new splitted
            f.bottom = new Segment(lefts[0].V2, rights[0].V2);
            
            for(int i = 1; i < n - 1; i++) {
                Segment top = new Segment(lefts[i].V1, rights[i].V1);
                Segment bottom = new Segment(lefts[i].V2, rights[i].V2);

                topFaces[i] = new Face(top, lefts[i], bottom, rights[i]);
            }

            if(n > 1) {
                Segment top = new Segment(lefts[n-1].V1, rights[n-1].V1);
                topFaces[n - 1] = new Face(top, lefts[n-1], topBottom, rights[n-1]);
            }

            return topFaces;
        }
    }
}
