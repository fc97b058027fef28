// Stand-in for Xamin.CircleSelector (radial menu asset, not here): a circle of buttons, each
// filling an equal part of the circle. Open and Close show and hide the buttons; the input source
// and the pad vector that point at a button are kept as values.
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;

namespace Xamin
{
    public class CircleSelector : MonoBehaviour
    {
        public List<GameObject> Buttons = new List<GameObject>();
        public Color AccentColor = Color.white;
        public Color DisabledColor = Color.gray;
        public SteamVR_Input_Sources VRInputSources;
        public Vector2 CustomInputVector;

        /// <summary>The part of the circle one button fills.</summary>
        public float _desiredFill => Buttons.Count == 0 ? 0f : 1f / Buttons.Count;

        public void Open() => SetButtonsActive(true);

        public void Close() => SetButtonsActive(false);

        private void SetButtonsActive(bool active)
        {
            foreach (var button in Buttons)
                if (button)
                    button.SetActive(active);
        }
    }
}
