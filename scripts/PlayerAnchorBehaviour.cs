using UnityEngine;

/// <summary>
/// Marks where the player stands in the white room: UserManager finds it in the scene, teleports the
/// player to its position, and shows or hides WhiteRoom when switching between the white room and
/// the project.
/// </summary>
public class PlayerAnchorBehaviour : MonoBehaviour
{
    public GameObject WhiteRoom;
}
