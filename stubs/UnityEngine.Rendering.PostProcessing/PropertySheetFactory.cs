// Stand-in for UnityEngine.Rendering.PostProcessing.PropertySheetFactory (the Unity engine is not here): one property sheet per shader.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PropertySheetFactory
    {
        private readonly Dictionary<Shader, PropertySheet> m_sheets = new Dictionary<Shader, PropertySheet>();

        public PropertySheet Get(Shader shader)
        {
            if (!m_sheets.TryGetValue(shader, out var sheet)) m_sheets[shader] = sheet = new PropertySheet(new Material(shader));
            return sheet;
        }
    }
}
