/*
 * Callback contract for objects hit by a camera raycaster: hover begin, update and end, click,
 * dragging and drag end each receive the same RaycastStruct.
 */
namespace Script.Interfaces
{
    public interface ICameraRaycastable
    {
        void OnCameraRaycasterHoverClick(Script.Interaction.SelectionSystem.Raycast.HandRaycastForUI.RaycastStruct rayStr);
        void OnCameraRaycasterHandHoverBegin(Script.Interaction.SelectionSystem.Raycast.HandRaycastForUI.RaycastStruct rayStr);
        void OnCameraRaycasterHandHoverUpdate(Script.Interaction.SelectionSystem.Raycast.HandRaycastForUI.RaycastStruct rayStr);
        void OnCameraRaycasterHandHoverEnd(Script.Interaction.SelectionSystem.Raycast.HandRaycastForUI.RaycastStruct rayStr);
        void OnCameraRaycasterHoverDragging(Script.Interaction.SelectionSystem.Raycast.HandRaycastForUI.RaycastStruct rayStr);
        void OnCameraRaycasterDragEnd(Script.Interaction.SelectionSystem.Raycast.HandRaycastForUI.RaycastStruct rayStr);
        /// <summary>
        /// The only callback with no RaycastStruct argument.
        /// </summary>
        void OnCameraRaycasterUnblockDropdown();
    }
}
