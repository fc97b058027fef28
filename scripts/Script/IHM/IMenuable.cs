using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Interface for menuable object
/// </summary>
/// 
namespace Script.IHM
{
    /// <summary>
    /// None is 0 and the default of an unset field.
    /// </summary>
    public enum MenuableMode { None, World, Keyplan }
    /// <summary>
    /// BuildMenu defaults to a world menu with empty texts and no close action, and buttons may be
    /// omitted.
    /// </summary>
    public interface IMenuable
    {
        SelectionSubMenuBehaviour MenuBehaviour { get; set; }

        /// <summary>
        /// Build a menu
        /// </summary>
        /// <returns> The built GameObject</returns>
        GameObject BuildMenu(GameObject prefab = null, MenuableMode mode = MenuableMode.World, string headerText = "", UnityAction onClickCloseAction = null,
                                    string confirmationText = "", params CustomMenuableButton[] buttons);

        void BuildCustomTeleportationTooltip(Vector3 positionToBeTeleportedTo, string headerText);

    }

}
