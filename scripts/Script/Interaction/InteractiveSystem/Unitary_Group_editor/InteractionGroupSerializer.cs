/*
 * Serializable record of a named group as two name lists, interacters and targets, used when
 * saving.
 */
using System.Collections.Generic;

namespace Script.Interaction.InteractiveSystem.Unitary_Group_editor
{
    #region Structure Save

    [System.Serializable] // Enobled Save
    public struct InteractionGroupSerializer
    {
        public string name;
        public List<string> InteractersName;
        public List<string> TargetsName;
    }

    #endregion Structure Save
}
