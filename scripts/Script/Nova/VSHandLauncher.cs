/*
 * Hand launcher variant that arranges a serialized list of item views in a circle on demand.
 */
using System.Collections.Generic;
using NovaSamples.HandMenu;
using Script.General.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using Nova;

namespace Script.Nova
{
    public class VSHandLauncher : HandLauncher
    {
        [SerializeField]
        private List<ItemView> m_itemViews = new List<ItemView>();

        /// <summary>
        /// Overridden with an empty body, so the base class Start logic does not run.
        /// </summary>
        public override void Start()
        {
        }
        
        
        
        private void DebugClick(Gesture.OnClick evt, PanelItemVisuals target, int index)
        {
            Debug.Log("[DEBUG] Click Nova detected");
        }

        public void ChangeInCircle()
        {
            foreach (var itemView in m_itemViews)
            {
                Debug.Log("name is :"+itemView.name);
                // Each view's layout is recalculated before its radial adjustment is applied.
                itemView.UIBlock.CalculateLayout();

                ApplyRadialAdjustment(itemView);
            }
        }

        // Update is called once per frame
        private void Update()
        {
            
        }
    }
}
