/*
 * An empty subclass of Unity's ToggleGroup that adds no behaviour of its own.
 */
using UnityEngine.UI;

namespace Script.IHM.WheelBrowser
{
    public class WheelToggleBehaviour : ToggleGroup
    {
    }
}
