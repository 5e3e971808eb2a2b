using System;
using UnityEngine;

namespace PELVOTIX.Editor.Disposition {
    [Serializable]
    public class Segment {
        private Guid v1Id, v2Id;

        private Vertice v1, v2;
        public Vertice V1 { get { return v1; } set { v1 = value; } }
        public Vertice V2 { get { return v2; } set { v2 = value; } }

        public float Length { get { return V1 != null && V2 != null ? Vector3.Distance(V1.Position, V2.Position) : 0; } } // Returns length between the two points in the segment

        /// <summary>Empty constructor</summary>
        public Segment() {}

        ///////////////////////////////////
        //          CONSTRUCTORS         //
        ///////////////////////////////////

        // V1 and V2 are new objects
        public Segment(Vertice v1, Vertice v2) {
            this.v1 = v1;
            this.v2 = v2;
            v1Id = v1.id;
            v2Id = v2.id;
        }

        // Create a new segment based on the original's positonss
        public Segment(Segment s) {
            // New vertices at the same positions; both copy the handles of the source's V1.
            V1 = new Vertice(s.V1.Position);
            V2 = new Vertice(s.V2.Position);
            V1.Subscribe(s.V1.Horizontal, Handle.HandleType.HORIZONTAL);
            V1.Subscribe(s.V1.Vertical, Handle.HandleType.VERTICAL);
            V2.Subscribe(s.V1.Horizontal, Handle.HandleType.HORIZONTAL);
            V2.Subscribe(s.V1.Vertical, Handle.HandleType.VERTICAL);
        }

        /// <summary>Init all segments (Useless right now because of serialization limitations</summary>
        public void Init() {
        }

        /// <summary>Subscribe both vertices to a handle</summary>
        /// <param name="handle">The handle to subscribe to</param>
        public void Subscribe(Handle handle) {
            v1.Subscribe(handle, handle.Type);
            v2.Subscribe(handle, handle.Type);
        }

        /// <summary>Draw the segment as a debug line of the given color.</summary>
        public void DrawDebug(Color c) {
            Debug.DrawLine(v1.Position, v2.Position, c);
        }

        /// <summary>Split a segment into n parts</summary>
        public static Segment[] NSplit(Segment s, int n) {
            if(n < 2) Debug.LogWarning("You cant split a segment in less than two.");

            // n parts need n+1 vertices, e.g. n of 3 adds points at 1/3 and 2/3.
            Vertice[] vertices = new Vertice[n + 1]; // n+1 vertices needed to produce n segments
            Segment[] segments = new Segment[n];     // The n parts of the original segment


            /* Create n-1 intermediary vertices to fit the vertices between each segment */
            vertices[0] = s.v1; // First vertex is the first of the segment (Avoid overwrite)
            for(int i = 1; i < n+1; i++) {
                vertices[i] = (Vertice.Lerp(s.v1, s.v2, (float) i / n)); // Create new interpolated vertice
                // Assign it to segment subscriptions
                if(s.v1.Vertical != null) vertices[i].Subscribe(s.v1.Vertical, Handle.HandleType.VERTICAL);
                if(s.v1.Horizontal != null) vertices[i].Subscribe(s.v1.Horizontal, Handle.HandleType.HORIZONTAL);
            }
            // The last interpolated vertex is replaced by the original end, so both ends stay the
            // shared instances.
            vertices[n] = s.v2; // Same for last vertex

            /* Create the n-1 segment lists */
            // We reuse the old segment to be the first of the list
            segments[0] = s; 
            s.v1 = vertices[0];  // Redundant but i want to be clear
            s.v2 = vertices[1];
            // Getting created segments
            for(int i = 1; i < n; i++) {
                segments[i] = new Segment(vertices[i], vertices[i + 1]);
            }
            return segments;
        }
    }
}
