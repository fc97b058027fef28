// Stand-in for NovaSamples.HandMenu.PanelUIController (Nova's hand menu sample, not here): the
// panel controller that shows the hand launcher and remembers that it is shown.
using UnityEngine;

namespace NovaSamples.HandMenu
{
    public class PanelUIController : MonoBehaviour
    {
        protected bool handLauncherActive;

        public virtual void Update() { }

        protected void ShowHandLauncher() => handLauncherActive = true;
    }
}
