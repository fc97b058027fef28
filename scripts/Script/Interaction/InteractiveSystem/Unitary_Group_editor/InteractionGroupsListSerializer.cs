/*
 * Serializable list of interaction group serializers.
 */
using System.Collections.Generic;

namespace Script.Interaction.InteractiveSystem.Unitary_Group_editor {
	[System.Serializable]
	public class InteractionGroupsListSerializer {
		public List<InteractionGroupSerializer> IGSlist;
	}
}
