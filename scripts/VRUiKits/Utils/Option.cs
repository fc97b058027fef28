/*
 * Serializable struct wrapping one string value, so Unity can store it.
 */
using System;

namespace VRUiKits.Utils
{
    [Serializable]
    public struct Option
    {
        public string value;
    }
}
