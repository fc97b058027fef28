// Stand-in for Vuplex.WebView.FocusedInputFieldType (the Vuplex web view is not here): what kind of page field has the focus.
namespace Vuplex.WebView
{
    public enum FocusedInputFieldType
    {
        None,
        Text
    }
}
