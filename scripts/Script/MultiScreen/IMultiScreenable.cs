namespace Script.MultiScreen
{
    /// <summary>
    /// Contract for views that can be moved between displays, and the calls a screen manager makes
    /// on them when the screen changes, the list of screens is needed or a monitor is unplugged.
    /// </summary>
    public interface IMultiScreenable
    {
        /// <summary>
        /// clients have to handle the method, if the manager wants the screen to be changed
        /// </summary>
        void DropdownSwitchScreenValueChanged(int newValue);

        /// <summary>
        /// clients have to handle the method, if the manager wants the dropdown to be filled with the available screens
        /// </summary>
        void FillDropDownWithListAvailableDisplays();

        /// <summary>
        /// clients have to handle the method, if the manager wants to keep the main display while
        /// the other would be unplugged (example: notebook plugged and display 3 is set, if the display 3 wants to get unplugged,
        /// the method should be invoked)
        /// </summary>
        void OnUnplugAtLeastOneConnectedDisplay();

        /// <summary>
        /// returns the current active display as id
        /// </summary>
        int GetIdCurrentDisplay();
    }
}
