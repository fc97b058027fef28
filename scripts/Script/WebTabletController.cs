/*
 * Drives an in-scene browser built from two Vuplex web views: a main view showing pages and a
 * URL-bar view that renders the inline CONTROLS_HTML. Start waits for both views, fits the bar
 * under m_urlParent, loads the configured default URL and wires messaging both ways: C# posts
 * SET_URL and SET_BUTTONS JSON to the bar, and the bar posts back CONTROLS_INITIALIZED, GO_BACK,
 * GO_FORWARD or the typed text. Virtual keyboard keys go to the bar or the main page depending on
 * m_urlPressed, and pointer enter and exit switch desktop input off and on.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;

namespace Script
{
    public class WebTabletController : MonoBehaviour
    {
        /// <summary>
        /// WebView Displaying the desired 2D content
        /// </summary>
        [SerializeField] private CanvasWebViewPrefab m_mainWebView;
        /// <summary>
        /// WebView displaying the current URL
        /// </summary>
        [SerializeField] private CanvasWebViewPrefab m_urlWebView;
        /// <summary>
        /// Parent the URL-bar view is attached to and stretched inside during Start.
        /// </summary>
        [SerializeField] private GameObject m_urlParent;

        [SerializeField] private Script.IHM.Desktop.DesktopToolbarEventHandler m_eventHandler;
        [SerializeField] private PageWebController m_secondaryViewWebController;
        [SerializeField] private KeyboardController m_keyboard;
        [SerializeField] private bool m_isVr;

        /// <summary>
        /// Set by OnUrlPressed; nothing in this class sets it back to false, so later keys keep
        /// going to the URL bar.
        /// </summary>
        public bool m_urlPressed = false;

        private Vector2 m_rectSize;
        private GameObject m_urlWebViewContent;

        /// <summary>
        /// HTML used to render the front-end for the controls.
        /// Note: all CSS and JavaScript must be included inline in this HTML.
        /// </summary>
        const string CONTROLS_HTML = @"
            <!DOCTYPE html>
            <html>
                <head>
                    <!-- This transparent meta tag instructs 3D WebView to allow the page to be transparent. -->
                    <meta name='transparent' content='true'>
                    <meta charset='UTF-8'>
                    <style>
                        body {
                            font-family: Helvetica, Arial, Sans-Serif;
                            margin: 0;
                            height: 100vh;
                            color: white;
                        }
                        .controls {
                            display: flex;
                            justify-content: space-between;
                            align-items: center;
                            height: 100%;
                        }
                        .controls > div {
                            background-color: #283237;
                            border-radius: 8px;
                            height: 100%;
                        }
                        .url-display {
                            flex: 0 0 75%;
                            width: 75%;
                            display: flex;
                            align-items: center;
                            overflow: hidden;
                            cursor: default;
                            color: white;
                            background-color: white;
                        }
                        
                        input[type=text] {
                            width: 100%;
                            white-space: nowrap;
                            overflow: hidden;
                            text-overflow: ellipsis;
                            padding: 0 15px;
                            font-size: 18px;
                        }
                        #url2 {
                            width: 100%;
                            white-space: nowrap;
                            overflow: hidden;
                            text-overflow: ellipsis;
                            padding: 0 15px;
                            font-size: 18px;
                            background-color: #283237;
                        }
                        .buttons {
                            flex: 0 0 20%;
                            width: 20%;
                            display: flex;
                            justify-content: space-around;
                            align-items: center;
                        }
                        .buttons > button {
                            font-size: 40px;
                            background: none;
                            border: none;
                            outline: none;
                            color: white;
                            margin: 0;
                            padding: 0;
                        }
                        .buttons > button:disabled {
                            color: rgba(255, 255, 255, 0.3);
                        }
                        .buttons > button:enabled {
                            color: rgba(0, 255, 0, 0.3);
                        }
                        .buttons > button:last-child {
                            transform: scaleX(-1);
                        }
                        /* For Gecko only, set the background color
                        to black so that the shader's cutout rect
                        can translate the black pixels to transparent.*/
                        @supports (-moz-appearance:none) {
                            body {
                                background-color: black;
                            }
                        }
                    </style>
                </head>
                <body>
                    <div class='controls'>
                        <div class='url-display'>
                            <form id='url2' onsubmit='vuplex.postMessage(document.getElementById(""url"").value); return false;'>
                                <input id='url' type='text' enabled='true' placeholder='www.google.fr'>
                                </input>
                            </form>
                        </div>
                        <div class='buttons'>
                            <button id='back-button' disabled='true' onclick='vuplex.postMessage(""GO_BACK"")'>←</button>
                            <button id='forward-button' disabled='true' onclick='vuplex.postMessage(""GO_FORWARD"")'>←</button>
                        </div>
                    </div>
                    <script>
                        // Handle messages sent from C#
                        function handleMessage(message) {
                            var data = JSON.parse(message.data);
                            if (data.type === 'SET_URL') {
                                document.getElementById('url').value = data.url;
                            } else if (data.type === 'SET_BUTTONS') {
                                document.getElementById('back-button').disabled = !data.canGoBack;
                                document.getElementById('forward-button').disabled = !data.canGoForward;
                            }
                        }
                        function attachMessageListener() {
                            window.vuplex.addEventListener('message', handleMessage);
                            window.vuplex.postMessage('CONTROLS_INITIALIZED');
                        }

                        if (window.vuplex) {
                            attachMessageListener();
                        } else {
                            window.addEventListener('vuplexready', attachMessageListener);
                        }
                    </script>
                </body>
            </html>
        ";

        /// <summary>
        /// Unity calls this as async void, so Start returns at the first await and the rest runs
        /// once the main view has initialized.
        /// </summary>
        private async void Start()
        {
            if(m_eventHandler != null)
            {
                m_eventHandler.OnPointerEntered.AddListener(OnPointerEnter);
                m_eventHandler.OnPointerExited.AddListener(OnPointerExit);
            }

            m_mainWebView.KeyboardEnabled = true;
            await m_mainWebView.WaitUntilInitialized();

            // Outside VR a new web view is created, replacing the serialized reference; in VR the
            // serialized one is used.
            if(!m_isVr)
                m_urlWebView = CanvasWebViewPrefab.Instantiate();

            Transform rectOfUrlWebView = m_urlWebView.transform;
            RectTransform asRectTransform = rectOfUrlWebView as RectTransform;
            // Zero offsets make the view's edges match its anchors inside m_urlParent, with scale
            // and rotation reset.
            rectOfUrlWebView.parent = m_urlParent.transform;
            asRectTransform.anchoredPosition3D = Vector3.zero;
            asRectTransform.offsetMin = Vector2.zero;
            asRectTransform.offsetMax = Vector2.zero;
            rectOfUrlWebView.localScale = Vector3.one;
            rectOfUrlWebView.localEulerAngles = Vector3.zero;

            m_urlWebView.KeyboardEnabled = true;
            // Wait until both web views are initialized before
            // telling the main web view to load a site.
            await Task.WhenAll(new Task[] { m_mainWebView.WaitUntilInitialized(), m_urlWebView.WaitUntilInitialized() });

            {
                // Both views render at density and resolution 2.0; the zoom buttons later step the
                // main view's resolution from this value.
                m_urlWebView.PixelDensity = 2.0f;
                m_urlWebView.Resolution = 2.0f;
            }

            {
                m_mainWebView.PixelDensity = 2.0f;
                m_mainWebView.Resolution = 2.0f;
            }

            // Invoke finds _refreshBackForwardState by its name string, so renaming that method
            // stops the buttons from updating without an error.
            m_mainWebView.WebView.UrlChanged += (sender, eventArgs) => {
                _setDisplayedUrl(eventArgs.Url);
                
                // After a new URL is set, use a timer to update the refresh state,
                // since we can't immediately get an updated answer from CanGoBack()/CanGoForward().
                Invoke("_refreshBackForwardState", 0.2f);
            };
            // Same configured URL as the home button.
            m_mainWebView.WebView.LoadUrl(Script.General.Managers.GlobalManager.Instance.ConfigManager.DefaultWebUrl);

            // Handle messages emitted from the controls web view
            m_urlWebView.WebView.MessageEmitted += Controls_MessageEmitted;
            // Use LoadHtml() to set HTML as the web view's content
            m_urlWebView.WebView.LoadHtml(CONTROLS_HTML);

            // On these two plugin types the cutout rect covers the whole view in normalized
            // coordinates.
            switch (m_urlWebView.WebView.PluginType) {
                case WebPluginType.AndroidGecko:
                case WebPluginType.UniversalWindowsPlatform:
                    m_urlWebView.SetCutoutRect(new Rect(0, 0, 1, 1));
                    break;
            }

            if(m_isVr)
            {
                // In VR the secondary page controller is flagged as secondary and its RawImage is
                // made visible.
                m_secondaryViewWebController.m_isSecondaryView = true;
                m_secondaryViewWebController.GetComponent<RawImage>().enabled = true;
            }

            if(m_keyboard)
            {
                KeyboardController controller = m_keyboard.GetComponent<KeyboardController>();
                // Keys and submit are routed through OnKeyboardPressed and OnSubmitPressed.
                controller.onKeyPressed.AddListener(OnKeyboardPressed);
                controller.onSubmit.AddListener(OnSubmitPressed);
            }
        }

        /// <summary>
        /// Sends each key to the URL bar after OnUrlPressed, otherwise to the main page.
        /// </summary>
        private void OnKeyboardPressed(string message)
        {
            if(m_urlPressed)
            {
                // The ".com" key is sent as four separate key presses.
                if(message == ".com")
                {
                    m_urlWebView.WebView.SendKey(".");
                    m_urlWebView.WebView.SendKey("c");
                    m_urlWebView.WebView.SendKey("o");
                    m_urlWebView.WebView.SendKey("m");
                }
                else
                    m_urlWebView.WebView.SendKey(message);
            }
            else
                m_mainWebView.WebView.SendKey(message);
        }

        /// <summary>
        /// Checks history before going back; the bar's GO_BACK message calls GoBack without this
        /// check.
        /// </summary>
        public async void OnBackPressed()
        {
            if (await m_mainWebView.WebView.CanGoBack())
            {
                m_mainWebView.WebView.GoBack();
            }
        }

        public async void OnForwardPressed()
        {
            if (await m_mainWebView.WebView.CanGoForward())
            {
                m_mainWebView.WebView.GoForward();
            }
        }

        public void OnUrlPressed()
        {
            m_urlPressed = true;
        }

        public void OnHomePagePressed()
        {
            m_mainWebView.WebView.LoadUrl(Script.General.Managers.GlobalManager.Instance.ConfigManager.DefaultWebUrl);
        }

        public void OnZoomInPressed()
        {
            // Zoom in lowers Resolution, which renders content larger; from 2.0 three presses
            // reach 0.5 and further presses are ignored.
            if (m_mainWebView.Resolution <= 0.5f)
                return;
            m_mainWebView.Resolution -= 0.5f;
        }

        public void OnZoomOutPressed()
        {
            // Zoom out raises Resolution in 0.5 steps; from 2.0 six presses reach 5.0, the upper
            // limit.
            if (m_mainWebView.Resolution >= 5.0f)
                return;
            m_mainWebView.Resolution += 0.5f;
        }

        private void OnSubmitPressed(string message)
        {
            if(m_urlPressed)
            {
                // Enter in the bar submits its form, whose handler posts the input text back to
                // Controls_MessageEmitted.
                m_urlWebView.WebView.SendKey("Enter");
            }
            else
            {
                m_mainWebView.WebView.SendKey("Enter");
            }
        }

        private void OnPointerEnter()
        {
            // Desktop input is off while the pointer is over the tablet and restored on exit.
            InputManager.ActivateAllDesktopInput(false);
        }

        private void OnPointerExit()
        {
            InputManager.ActivateAllDesktopInput(true);
        }

        private void _setDisplayedUrl(string url)
        {
            if (m_urlWebView.WebView != null)
            {
                // Matches the SET_URL case in the page's handleMessage, which writes the URL into
                // the input box.
                string message = "{ \"type\": \"SET_URL\", \"url\": \"" + url + "\" }";
                m_urlWebView.WebView.PostMessage(message);
            }
        }

        private async void _refreshBackForwardState()
        {
            // The two queries run one after the other; the result sets the disabled state of the
            // bar's back and forward buttons.
            bool canGoBack = await m_mainWebView.WebView.CanGoBack();
            bool canGoForward = await m_mainWebView.WebView.CanGoForward();
            // Calling ToLowerInvariant() is important since invariant culture is needed
            // to generate a valid JSON boolean for both English and non-English locales.
            string message = "{ \"type\": \"SET_BUTTONS\", \"canGoBack\": " + canGoBack.ToString().ToLowerInvariant() + ", \"canGoForward\": " + canGoForward.ToString().ToLowerInvariant() + " }";
            m_urlWebView.WebView.PostMessage(message);
        }

        /// <summary>
        /// Handles messages emitted from the controls web view that the user
        /// interacted with, like pressing the back or forward buttons.
        /// </summary>
        private void Controls_MessageEmitted(object sender, EventArgs<string> eventArgs)
        {
            // CONTROLS_INITIALIZED arrives once the page's listener is attached, so the current
            // URL is shown even if it loaded first.
            if (eventArgs.Value == "CONTROLS_INITIALIZED")
            {
                _setDisplayedUrl(m_mainWebView.WebView.Url);
            } else if (eventArgs.Value == "GO_BACK")
            {
                m_mainWebView.WebView.GoBack();
            } else if (eventArgs.Value == "GO_FORWARD")
            {
                m_mainWebView.WebView.GoForward();
            } else
            {
                if (eventArgs.Value.Length >= 7)
                {
                    if (eventArgs.Value.Substring(0, 7) == "http://" ||
                        (eventArgs.Value.Length >= 8 && eventArgs.Value.Substring(0, 8) == "https://"))
                    {
                        m_mainWebView.WebView.LoadUrl(eventArgs.Value);
                        _setDisplayedUrl(eventArgs.Value);
                        return;
                    }
                }
                
                m_mainWebView.WebView.LoadUrl("https://www.google.com/search?q=" + System.Uri.EscapeDataString(eventArgs.Value));
                _setDisplayedUrl("https://www.google.com/search?q=" + System.Uri.EscapeDataString(eventArgs.Value));
            }
        }

        void OnDestroy()
        {
        }
    }
}
