/*
 * Marks a child transform as the Bar position shown for the configured state.
 */
using PELVOTIX.UI;
using UnityEngine;

namespace PELVOTIX.Mobile.Edition
{
    public class BarAnchor : MonoBehaviour
    {
        [SerializeField]
        private Bar.BarState state;
        public Bar.BarState State { get => state; private set => state = value; }
    }
}
