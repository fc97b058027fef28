/*
 * Drives a Vuplex canvas web view shown on a tactile surface. Start waits for the web view and
 * then wires keyboard visibility to the page's focused input field. It also records the collider
 * size used to map hits and adds a page-load script that hides scrollbars. Raycast clicks are
 * turned into normalized web view coordinates, and drag movement from the tactile base scrolls the
 * page.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Script
{
    public class
        PageWebController : Script.Interaction.TactileScreenBehaviour
    {
        [SerializeField] private Vuplex.WebView.CanvasWebViewPrefab m_mainWebView;

        [SerializeField] private KeyboardController m_keyboard;

        [SerializeField] private WebTabletController m_webTabletController;
        /// <summary>
        /// The BoxCollider's x and y sizes are used as divisors when mapping a hit point, so a
        /// zero-sized collider gives non-finite coordinates.
        /// </summary>
        private Vector2 m_rectSize;

        public bool m_isSecondaryView = false;

        private bool m_firstInteractionDone;

        // Start is called before the first frame update
        protected override async void Start()
        {
            // The web view must be initialized before its events and page-load scripts can be
            // used.
            await Task.WhenAll(m_mainWebView.WaitUntilInitialized());

            m_mainWebView.WebView.FocusedInputFieldChanged += (sender, eventArgs) =>
            {
                // The keyboard is shown for any focused input type other than None and hidden
                // otherwise.
                bool showKeyboard = eventArgs.Type != Vuplex.WebView.FocusedInputFieldType.None;
                m_keyboard.gameObject.SetActive(showKeyboard);
            };

            // Start needs a BoxCollider on this GameObject.
            m_rectSize = GetComponent<BoxCollider>().size;

            m_mainWebView.WebView.PageLoadScripts.Add(@"
                var styleElement = document.createElement('style');
                styleElement.innerText = `
                  *::-webkit-scrollbar {
                    display: none;
                  }
                  * {
                    scrollbar-width: none;
                    -ms-overflow-style: none;
                  }
                `;
                document.head.appendChild(styleElement);
            ");
        }

        public void OnRaycastHoverBegin(Script.Interaction.SelectionSystem.Raycast.HandRaycastForUI.RaycastStruct rayStr)
        {
        }

        // this is for clickable items only
        public void OnRaycastHoverClick(Script.Interaction.SelectionSystem.Raycast.HandRaycastForUI.RaycastStruct rayStr)
        {
            // get the position in the local rect
            var pointerEventData = new UnityEngine.EventSystems.PointerEventData(
                UnityEngine.EventSystems.EventSystem.current);

            // The hit point in the target's local space is divided by the collider size. For
            // example, size (2, 1) and hit (0.5, 0.25) give (0.25, 0.25).
            Vector2 normalizedPosition =
                (Vector2)rayStr.e.target.InverseTransformPoint(rayStr.e.hitPoint) / m_rectSize;

            normalizedPosition.x += 0.5f;
            // These steps shift the origin to a corner and flip y, because Vuplex expects a
            // normalized point measured from the top-left. The example above becomes (0.75, 0.25).
            normalizedPosition.y = -normalizedPosition.y + 0.5f;

            pointerEventData.position = normalizedPosition;

            m_mainWebView.WebView.Click(pointerEventData.position);

            // A secondary view flags the click as a URL press on the tablet controller; the main
            // view clears that flag.
            if (m_isSecondaryView)
            {
                m_webTabletController.m_urlPressed = true;
                return;
            }

            m_webTabletController.m_urlPressed = false;
        }

        public void OnRaycastHoverEnd()
        {
        }

        // for non clickable items (not UI elements)
        protected override void MoveTarget(Vector3 move)
        {
            if (m_mainWebView)
            {
                // Only x is negated, and both axes are truncated to int, so moves smaller than one
                // unit do not scroll.
                m_mainWebView.WebView.Scroll((int)-move.x, (int)(move.y));
            }
        }
    }
}
