/*
 * Pairs the AudioHUDBehaviour and RectTransform read from one HUD object; a component not found
 * leaves its field null.
 */
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;

public struct SingleHudOverlay
{
    public Script.Network.Voice.AudioHUDBehaviour behaviour;
    public RectTransform rectTransform;

    public SingleHudOverlay(GameObject Prefab)
    {
        behaviour = Prefab.transform.GetComponent<Script.Network.Voice.AudioHUDBehaviour>();
        rectTransform = Prefab.transform.GetComponent<RectTransform>();
    }
}
