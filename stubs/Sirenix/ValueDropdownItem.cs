// Stand-in for Sirenix.OdinInspector.ValueDropdownItem (Odin Inspector): one entry of an inspector dropdown: a label and its value.
namespace Sirenix.OdinInspector
{
    public struct ValueDropdownItem
    {
        public string Text;
        public object Value;

        public ValueDropdownItem(string text, object value)
        {
            Text = text;
            Value = value;
        }

        public override string ToString() => Text ?? Value?.ToString() ?? "";
    }

    public struct ValueDropdownItem<T>
    {
        public string Text;
        public T Value;

        public ValueDropdownItem(string text, T value)
        {
            Text = text;
            Value = value;
        }

        public override string ToString() => Text ?? Value?.ToString() ?? "";
    }
}
