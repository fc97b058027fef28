/*
 * Passes hand hover begin and end to the base UI element only when hints are enabled; otherwise
 * hover is ignored.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class VSUIElement : UIElement
{
    [SerializeField]
    public bool m_showHints;

    protected override void OnHandHoverBegin(Valve.VR.InteractionSystem.Hand hand) {
        if (m_showHints) { base.OnHandHoverBegin(hand); }
    }

    protected override void OnHandHoverEnd(Valve.VR.InteractionSystem.Hand hand) {
        if (m_showHints) { base.OnHandHoverEnd(hand); }
    }
}
