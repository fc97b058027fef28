// Stand-in for UnityEngine.Animations.Rigging.WeightedTransformArray (the Unity engine is not here): the weighted sources of a constraint.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Animations.Rigging
{
    public struct WeightedTransformArray : IEnumerable<WeightedTransform>
    {
        private List<WeightedTransform> m_items;

        public int Count => m_items?.Count ?? 0;
        public void Add(WeightedTransform item) => (m_items ??= new List<WeightedTransform>()).Add(item);
        public WeightedTransform this[int index] => m_items[index];

        public IEnumerator<WeightedTransform> GetEnumerator() => (m_items ?? new List<WeightedTransform>()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
