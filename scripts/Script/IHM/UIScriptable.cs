/*
 * A ScriptableObject asset, made from Unity's Create menu, that holds one set of sprites for the
 * standard UI element kinds so they can be assigned in one place.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Script.IHM
{
    [CreateAssetMenu(fileName = "UIResources", menuName = "ScriptableObjects/UIResources", order = 2)]
    [System.Serializable]
    public class UIScriptable : ScriptableObject
    {
        public Sprite background;
        public Sprite checkmark;
        public Sprite dropdown;
        public Sprite inputField;
        public Sprite knob;
        public Sprite mask;

        public Sprite standard;
    }
}
