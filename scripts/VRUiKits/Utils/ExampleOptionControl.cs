/*
 * Logs each selection from the OptionsManager on the same object and switches the laser pointer:
 * index 0 selects the left hand and index 1 the eye.
 */
using UnityEngine;

namespace VRUiKits.Utils
{
    public class ExampleOptionControl : MonoBehaviour
    {
		OptionsManager optionsManager;

		// Start is called before the first frame update
		void Start()
		{
			optionsManager = GetComponent<OptionsManager>();

			optionsManager.OnOptionSelected += new OptionsManager.OnOptionSelectedHandler(SwitchInteractionMode);
		}

		private void SwitchInteractionMode(int i)
		{
			Debug.Log("Current selected index: " + i);
			// Without a laser input module instance the index is only logged; other indices leave
			// the pointer unchanged.
			if (null == LaserInputModule.instance)
			{
				return;
			}
			if (0 == i)
			{
				LaserInputModule.instance.pointer = Pointer.LeftHand;
			}
			else if (1 == i)
			{
				LaserInputModule.instance.pointer = Pointer.Eye;
			}
		}
	}
}
