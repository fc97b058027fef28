// Stand-in for Vuplex.WebView.IWebView (the Vuplex web view is not here): a web view's page and navigation.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    /// <summary>
    /// A smaller interface than the Vuplex one, which declares further members such as
    /// ExecuteJavaScript and Dispose that are absent here.
    /// </summary>
    public interface IWebView
    {
        event EventHandler<UrlChangedEventArgs> UrlChanged;
        event EventHandler<EventArgs<string>> MessageEmitted;
        event EventHandler<FocusedInputFieldChangedEventArgs> FocusedInputFieldChanged;

        string Url { get; }
        WebPluginType PluginType { get; }
        List<string> PageLoadScripts { get; }

        void LoadUrl(string url);
        void LoadHtml(string html);
        Task<bool> CanGoBack();
        Task<bool> CanGoForward();
        void GoBack();
        void GoForward();
        void PostMessage(string data);
        void SendKey(string key);
        void Click(Vector2 normalizedPoint);
        void Scroll(int scrollDeltaX, int scrollDeltaY);
    }
}
