using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VS.Util
{
    /// <summary>
    /// Helpers on the scene hierarchy: destroying objects, clearing children, finding a child at
    /// any depth, and changing layers over a hierarchy.
    /// </summary>
    public static class GameObjectUtil
    {
        /// <summary> Destroys the object if it still exists (at the end of the frame). </summary>
        public static void Destroy(this Object obj)
        {
            if (obj)
                Object.Destroy(obj);
        }

        /// <summary> Destroys each object given that still exists (at the end of the frame). </summary>
        public static void Destroy(params Object[] objects)
        {
            foreach (Object obj in objects)
            {
                if (obj)
                    Object.Destroy(obj);
            }
        }

        /// <summary> Destroys every child of the parent, at once when immediate is set, else at the
        /// end of the frame. </summary>
        public static void ClearChildren(this Transform parent, bool immediate = false)
        {
            if (!parent)
                return;
            foreach (Transform child in parent.Cast<Transform>().ToList())
            {
                if (immediate)
                    Object.DestroyImmediate(child.gameObject);
                else
                    Object.Destroy(child.gameObject);
            }
        }

        public static void ClearChildren(this GameObject parent, bool immediate = false)
        {
            if (parent)
                ClearChildren(parent.transform, immediate);
        }

        /// <summary> Finds a descendant by name, breadth first, so the shallowest match wins; null when none. </summary>
        public static Transform FindDeepChild(this Transform parent, string name)
        {
            var queue = new Queue<Transform>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                Transform current = queue.Dequeue();
                foreach (Transform child in current)
                {
                    if (child.name == name)
                        return child;
                    queue.Enqueue(child);
                }
            }

            return null;
        }

        /// <summary> The descendants of root down to the given depth (1 = direct children), ordered
        /// by level, root first when includeRoot is set. </summary>
        public static List<Transform> GetChildrenOrderedByLevel(Transform root, int depth, bool includeRoot)
        {
            var result = new List<Transform>();
            if (!root)
                return result;
            if (includeRoot)
                result.Add(root);
            var level = new List<Transform> { root };
            for (int i = 0; i < depth && level.Count > 0; i++)
            {
                level = level.SelectMany(t => t.Cast<Transform>()).ToList();
                result.AddRange(level);
            }

            return result;
        }

        /// <summary> Parents the object's transform, keeping its world pose. </summary>
        public static void SetParent(this GameObject gameObject, Transform parent) => gameObject.transform.SetParent(parent);

        public static void SetParent(this GameObject gameObject, GameObject parent) => gameObject.transform.SetParent(parent.transform);

        /// <summary> Puts the object, and its whole hierarchy when recursive, on the layer. </summary>
        public static void ChangeLayerTo(this GameObject gameObject, int layer, bool recursive = true)
        {
            ChangeLayerToWithException(gameObject, layer, recursive ? null : new Transform[0], recursive);
        }

        /// <summary> Puts the object and its hierarchy on the layer, leaving the exceptions and their
        /// own hierarchies as they are. </summary>
        public static void ChangeLayerToWithException(this GameObject gameObject, int layer, IEnumerable<Transform> exceptions, bool recursive = true)
        {
            if (!gameObject || (exceptions != null && exceptions.Contains(gameObject.transform)))
                return;
            gameObject.layer = layer;
            if (!recursive)
                return;
            foreach (Transform child in gameObject.transform)
                ChangeLayerToWithException(child.gameObject, layer, exceptions, true);
        }

        /// <summary> Puts a Nova UI hierarchy on the layer: the objects, and the layer each block
        /// renders on (its own, and its children's when recursive). </summary>
        public static void ChangeNovaLayerTo(this GameObject gameObject, int layer, bool recursive = true)
        {
            if (!gameObject)
                return;
            gameObject.ChangeLayerTo(layer, recursive);
            var blocks = recursive
                ? gameObject.GetComponentsInChildren<global::Nova.UIBlock>(true)
                : gameObject.GetComponents<global::Nova.UIBlock>();
            foreach (var block in blocks)
                block.GameObjectLayer = layer;
        }
    }
}
