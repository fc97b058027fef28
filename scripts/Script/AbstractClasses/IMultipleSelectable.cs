/*
 * Contract for items whose check box can be shown, ticked and queried.
 */
namespace Script.AbstractClasses
{
    public interface IMultipleSelectable
    {
        bool IsSelected { get; }
        void DisplayCheckBox(bool value);
        void SelectCheckBox(bool value);
    }
}
