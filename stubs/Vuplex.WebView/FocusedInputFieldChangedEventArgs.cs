// Stand-in for Vuplex.WebView.FocusedInputFieldChangedEventArgs (the Vuplex web view is not here): the page field that got the focus.
using System;

namespace Vuplex.WebView
{
    public class FocusedInputFieldChangedEventArgs : EventArgs
    {
        public readonly FocusedInputFieldType Type;

        public FocusedInputFieldChangedEventArgs(FocusedInputFieldType type)
        {
            Type = type;
        }
    }
}
