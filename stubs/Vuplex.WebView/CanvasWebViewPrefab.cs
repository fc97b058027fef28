// Stand-in for Vuplex.WebView.CanvasWebViewPrefab (the Vuplex web view and its browser engine are not
// here): a plain web view on a canvas. Its page is blank: it loads nothing and runs no script, so no
// focus or key reaches a page; it keeps the URLs it is sent to, with back/forward history, the points
// clicked and how far the page was scrolled. What a page's script would post (vuplex.postMessage) is
// posted by the host or a test through PostMessageFromPage.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    public class CanvasWebViewPrefab : MonoBehaviour
    {
        private BlankWebView m_webView;

        public bool KeyboardEnabled { get; set; }
        public float PixelDensity { get; set; } = 1f;
        public float Resolution { get; set; } = 1f;

        public IWebView WebView => m_webView ??= new BlankWebView();

        public static CanvasWebViewPrefab Instantiate() =>
            new GameObject("CanvasWebViewPrefab", typeof(RectTransform)).AddComponent<CanvasWebViewPrefab>();

        public Task WaitUntilInitialized()
        {
            m_webView ??= new BlankWebView();
            return Task.CompletedTask;
        }

        public void SetCutoutRect(Rect rect) { }

        /// <summary>A message posted by the page's script, raised to the web view's MessageEmitted.</summary>
        public void PostMessageFromPage(string message) => ((BlankWebView)WebView).Emit(message);

        public sealed class BlankWebView : IWebView
        {
            private readonly List<string> m_history = new List<string>();
            private int m_current = -1;

            public event EventHandler<UrlChangedEventArgs> UrlChanged;
            public event EventHandler<EventArgs<string>> MessageEmitted;
            public event EventHandler<FocusedInputFieldChangedEventArgs> FocusedInputFieldChanged;

            public string Url => m_current >= 0 ? m_history[m_current] : "about:blank";
            public WebPluginType PluginType => WebPluginType.Mock;
            public List<string> PageLoadScripts { get; } = new List<string>();

            public void LoadUrl(string url)
            {
                m_history.RemoveRange(m_current + 1, m_history.Count - m_current - 1);
                m_history.Add(url);
                m_current = m_history.Count - 1;
                UrlChanged?.Invoke(this, new UrlChangedEventArgs(url));
            }

            public void LoadHtml(string html) { }

            public Task<bool> CanGoBack() => Task.FromResult(m_current > 0);
            public Task<bool> CanGoForward() => Task.FromResult(m_current < m_history.Count - 1);

            public void GoBack()
            {
                if (m_current <= 0) return;
                m_current--;
                UrlChanged?.Invoke(this, new UrlChangedEventArgs(Url));
            }

            public void GoForward()
            {
                if (m_current >= m_history.Count - 1) return;
                m_current++;
                UrlChanged?.Invoke(this, new UrlChangedEventArgs(Url));
            }

            public void Emit(string message) => MessageEmitted?.Invoke(this, new EventArgs<string>(message));

            public void PostMessage(string data) { }
            public void SendKey(string key) { }
            /// <summary>The points clicked, from the page's top left (0, 0) to its bottom right (1, 1).</summary>
            public List<Vector2> Clicks { get; } = new List<Vector2>();
            /// <summary>The sum of the scroll deltas the page was given.</summary>
            public Vector2Int Scrolled { get; private set; }

            public void Click(Vector2 normalizedPoint) => Clicks.Add(normalizedPoint);
            public void Scroll(int scrollDeltaX, int scrollDeltaY) => Scrolled += new Vector2Int(scrollDeltaX, scrollDeltaY);
        }
    }
}
