// Stand-in for UnityEngine.LayerMask (the Unity engine is not here): a set of layers as a bit mask.
// The layer names live in the project's settings, which are not here: the engine's built-in layers
// keep their indices, the project's "Player" layer is 6 (AreaTrigger tests `layer == 6`), and each other
// name gets the next free index (8..31) the first time it is named.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] s_names = new string[32];

        static LayerMask()
        {
            s_names[0] = "Default"; s_names[1] = "TransparentFX"; s_names[2] = "Ignore Raycast"; s_names[4] = "Water"; s_names[5] = "UI";
            s_names[6] = "Player";
        }

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (s_names)
            {
                int index = System.Array.IndexOf(s_names, layerName);
                if (index >= 0) return index;
                for (int i = 8; i < 32; i++)
                    if (s_names[i] == null) { s_names[i] = layerName; return i; }
                return -1;
            }
        }

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_names[layer] ?? "" : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
