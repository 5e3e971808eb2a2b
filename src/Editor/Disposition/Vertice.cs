using System;
using UnityEngine;
using PELVOTIX.Serialization;
namespace PELVOTIX.Editor.Disposition {
    [Serializable]
    public class Vertice {
        public Vertice() { 
            Position = Vector3.zero; 
            this.id = Guid.NewGuid();
        }
        public Vertice(Vector3 pos) { 
            Position = pos;
            this.id = Guid.NewGuid();
        }
        public Vertice(Vector3 pos, Guid id) { 
            Position = pos;
            this.id = id;
        }

        private Vector3Data position;
        public Guid id;

        public Vector3 Position { 
            get { return position.AsVector3(); } 
            set { position = new Vector3Data(value); }
        }

        /// <summary>
        /// Handles stay out of serialization, so a loaded vertex has no links until it subscribes
        /// again.
        /// </summary>
        [NonSerialized]
        private Handle vertical, horizontal;

        /// <summary>A vertice can be linked to a horizontal handle AND a vertical handle</summary>
        public Handle Horizontal { get { return horizontal; } set { horizontal = value; } }

        /// <summary>A vertice can be linked to a horizontal handle AND a vertical handle</summary>
        public Handle Vertical { get { return vertical; } set { vertical = value; } }

        /// <summary>Subscribe this vertice to a handle, this will automaticlay unsubscribe if it was already subscribed to</summary>
        public void Subscribe(Handle handle, Handle.HandleType type) {
            // Unsubscribe previous subscription
            if(type == Handle.HandleType.VERTICAL) { if(vertical != null) vertical.UnSubscribe(this); vertical = handle; }
            else { if(horizontal != null) horizontal.UnSubscribe(this); horizontal = handle; }

            // Subscribe to new Handle
            if(handle != null) handle.Subscribe(this);
        }

        /// <summary>Move this vertice to the average position of itself a given Vertice</summary>
        public void Avg(Vertice v2) { Position = (Position + v2.Position) * 0.5f; }

        /// <summary>Object the move while been dragged</summary>
        public void HandleDrag(Vector3 offset) { Position += offset; }

        #region Static operators
        /// <summary>Avergae position of two vertices</summary>
        public static Vertice Avg(Vertice v1, Vertice v2) { return new Vertice((v1.Position + v2.Position) * 0.5f); }

        /// <summary>Linear interpolation between two vertices</summary>
        public static Vertice Lerp(Vertice v1, Vertice v2, float percentage)  {
            // The ratio is clamped to 0..1, so the point always lies on the segment.
            percentage = Mathf.Clamp01(percentage);
            return new Vertice(v1.Position + (v2.Position - v1.Position) * percentage);
        }
        #endregion
    }
}
