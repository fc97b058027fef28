// Stand-in for Vuplex.WebView.UrlChangedEventArgs (the Vuplex web view is not here): the URL a web view went to.
using System;

namespace Vuplex.WebView
{
    public class UrlChangedEventArgs : EventArgs
    {
        public readonly string Url;

        public UrlChangedEventArgs(string url)
        {
            Url = url;
        }
    }
}
