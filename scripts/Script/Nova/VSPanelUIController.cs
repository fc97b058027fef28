using NovaSamples.HandMenu;
using UnityEngine;

namespace Script.Nova
{
    public class VSPanelUIController: PanelUIController
    {
        // Start is called before the first frame update
        private void Start()
        {
        }

        // Update is called once per frame
        public override void Update()
        {
                // Shows the hand launcher every frame it is found inactive, replacing the base
                // per-frame behaviour.
                if (!handLauncherActive)
                {
                    ShowHandLauncher();
                }
        }
    }
}
