// Stand-in for Vuplex.WebView.EventArgs<T> (the Vuplex web view is not here): an event's value.
namespace Vuplex.WebView
{
    public class EventArgs<T> : System.EventArgs
    {
        public readonly T Value;

        public EventArgs(T value)
        {
            Value = value;
        }
    }
}
