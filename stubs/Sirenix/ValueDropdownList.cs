// Stand-in for Sirenix.OdinInspector.ValueDropdownList (Odin Inspector): the labelled values of an inspector dropdown, as a list.
using System.Collections.Generic;

namespace Sirenix.OdinInspector
{
    public class ValueDropdownList<T> : List<ValueDropdownItem<T>>
    {
        public void Add(string text, T value) => Add(new ValueDropdownItem<T>(text, value));
    }
}
