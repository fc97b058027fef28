/*
 * Makes a button group where at most one button is on and all may be off: choosing the active
 * button switches it off, while choosing an inactive one turns it on and the rest off. Example:
 * with A on, choosing B gives B on and A off; choosing B again leaves none on. A null or unlisted
 * button only logs an error.
 */
using Script.IHM;
using UnityEngine;

namespace Script.Tools.InfobulleNova
{
    public class CustomButtonInterface : CustomButtonGroup
    {
        public override void SwitchToButton(CustomButtonBoolean button)
        {
            if (!button)
            {
                Debug.LogError("[ButtonGroup] Input button is null");
                return;
            }

            if (!m_buttons.Contains(button))
            {
                Debug.LogError($"[ButtonGroup] Button {button.name} is not in the referenced array of buttons");
                return;
            }
            
            if (button.State)
            {
                button.SetState(false);
            }
            else
            {
                foreach (var b in m_buttons)
                {
                    if (b.Equals(button))
                    {
                        button.SetState(true);
                    }
                    else
                    {
                        b.SetState(false);
                    }
                }
            }
        }
    }
}
