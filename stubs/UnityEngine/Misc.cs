// Stand-in for Unity's small shared types: SendMessageOptions, Space and LayerMask (layer names: Unity's built-in ones,
// and each other name gets the next free user layer (8..31) the first time it is asked for).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public enum Space
    {
        World = 0,
        Self = 1
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>();
        static int nextUserLayer = 8;

        int mask;

        public int value { get { return mask; } set { mask = value; } }

        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int v) { LayerMask m; m.mask = v; return m; }

        /// <summary>
        /// Unity returns -1 for any name the project's layer settings do not define; here only an
        /// empty name, or a new name once layers 8..31 are all taken, gets -1.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            int i = System.Array.IndexOf(names, layerName);
            if (i >= 0) { return i; }
            int layer;
            if (!layers.TryGetValue(layerName, out layer))
            {
                if (nextUserLayer > 31 || string.IsNullOrEmpty(layerName)) { return -1; }
                layer = nextUserLayer++;
                layers[layerName] = layer;
            }
            return layer;
        }

        public static string LayerToName(int layer)
        {
            if (layer >= 0 && layer < names.Length && names[layer] != null) { return names[layer]; }
            foreach (KeyValuePair<string, int> kv in layers)
            {
                if (kv.Value == layer) { return kv.Key; }
            }
            return "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) { m |= 1 << l; }
            }
            return m;
        }
    }
}
