/*
 * Adds desktop drawing on a whiteboard to an anchorage behaviour. Anchoring shows the toolbar and
 * puts a DesktopPencilBehaviour on the hand under the player's 2D fallback rig, on the Default
 * layer with a non-kinematic Rigidbody. Releasing hides the toolbar, destroys the pencils and
 * returns that hand to the Player layer as kinematic. The toolbar's colour buttons and size slider
 * call the public methods, which keep the colour and separate pen and eraser sizes so the next
 * anchoring restores them.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;
using VS.Util;
using UnityEngine.UI;

namespace Script.Interaction.Whiteboard
{
    public class WhiteboardDesktopController : DesktopAnchorageBehaviour
    {
        [SerializeField]
        private GameObject m_desktopWhiteboardToolbar;
        [SerializeField]
        private Slider m_sliderForPencilSize;
        [SerializeField]
        private Button m_blackButton;
        [SerializeField]
        private Button m_blueButton;
        [SerializeField]
        private Button m_redButton;
        [SerializeField]
        private Button m_greenButton;
        [SerializeField]
        private Button m_whiteButton;
        private DesktopPencilBehaviour m_currentDesktopPencilBehaviour;
        /// <summary>
        /// The button tinted green as the current choice; ChangeColorTo sets it back to white
        /// before the caller assigns and tints the new one.
        /// </summary>
        private Button m_selectedButton;
        /// <summary>
        /// The colour index given to each new pencil on anchoring.
        /// </summary>
        private byte m_currentColor = 0;
        /// <summary>
        /// Pen and eraser sizes are kept apart, so switching to the eraser and back restores each
        /// one's last size, at first 4 and 32.
        /// </summary>
        private int m_currentPencilSize = 4;
        private int m_currentEraserSize = 32;
        protected override void Start()
        {
            base.Start();
            m_selectedButton = m_blackButton;
            m_selectedButton.image.color = Color.green;

        }

        protected override void Update()
        {
            base.Update();
        }

        public override void ReleaseAnchorage()
        {
            // Returns when not anchored, so a second release does not clear the hand again.
            if (!m_isAnchored)
                return;
            base.ReleaseAnchorage();
            Player playerInstance = Player.instance;
            SetDisplayedStateWhiteboardToolbar(false);
            ClearHandOnRelease(playerInstance);

        }
        private void Awake()
        {
            VSPlayer.OnAfterSwitchingToVr += UnDisplayNotification;
            VSPlayer.OnAfterSwitchingToDesktop += DisplayNotification;
        }

        private static void ClearHandOnRelease(Player playerInstance)
        {
            // Only the first Hand under the 2D fallback rig is handled, so VR hands never get a
            // pencil here.
            Hand vrHand = playerInstance.rig2DFallback.GetComponentInChildren<Hand>();
            if (vrHand)
            {
                GameObject vrHandGameobject = vrHand.gameObject;
                // Every DesktopPencilBehaviour on that object is destroyed, not only the one this
                // controller added.
                foreach(DesktopPencilBehaviour desktopPencilBehaviour in vrHandGameobject.GetComponents<DesktopPencilBehaviour>())
                {
                    Destroy(desktopPencilBehaviour);
                }
                vrHandGameobject.ChangeLayerTo(LayerMask.NameToLayer("Player"), false);
                Rigidbody rb = vrHandGameobject.GetComponent<Rigidbody>();
                if (rb)
                {
                    rb.useGravity = false;
                    rb.isKinematic = true;
                }
            }
                    
        }

        protected override void ForceAnchorage()
        {
            if (m_isAnchored)
                return;
            base.ForceAnchorage();
            Player playerInstance = Player.instance;
            SetDisplayedStateWhiteboardToolbar(true);
            // The toolbar is shown first, then the pencil is set up from the stored colour and the
            // size kept for that colour.
            SetHandOnAnchored(playerInstance);


        }

        private void SetHandOnAnchored(Player playerInstance)
        {
            Hand vrHand= playerInstance.rig2DFallback.GetComponentInChildren<Hand>();
            if (vrHand)
            {
                GameObject vrHandGameobject = vrHand.gameObject;
                m_currentDesktopPencilBehaviour = vrHandGameobject.AddComponent<DesktopPencilBehaviour>();
                vrHandGameobject.ChangeLayerTo(LayerMask.NameToLayer("Default"), false);
                Rigidbody rb = vrHandGameobject.GetComponent<Rigidbody>();
                if (rb)
                {
                    rb.useGravity = false;
                    // No gravity, but non-kinematic while anchored; release makes it kinematic
                    // again.
                    rb.isKinematic = false;
                }
                m_currentDesktopPencilBehaviour.m_colorV2 = m_currentColor;
                // Example: with the eraser colour the pencil gets m_currentEraserSize (32 at
                // first); any other colour gets m_currentPencilSize (4 at first).
                m_currentDesktopPencilBehaviour.scaleOfPencil = m_currentColor == byteColorIndex.White? m_currentEraserSize:m_currentPencilSize;
            }
        }

        private void SetDisplayedStateWhiteboardToolbar(bool state)
        {
            if (!m_desktopWhiteboardToolbar)
                return;
            m_desktopWhiteboardToolbar.SetActive(state);
        }


        public void ChangeColorToBlack()
        {
            ChangeColorTo(byteColorIndex.Black);
            m_selectedButton = m_blackButton;
            // ChangeColorTo has already set the previous button to white, so only the new one
            // shows green.
            m_selectedButton.image.color = Color.green;
        }

        public void ChangeColorToBlue()
        {
            ChangeColorTo(byteColorIndex.Blue);
            m_selectedButton = m_blueButton;
            m_selectedButton.image.color = Color.green;
        }

        public void ChangeColorToRed()
        {
            ChangeColorTo(byteColorIndex.Red);
            m_selectedButton = m_redButton;
            m_selectedButton.image.color = Color.green;
        }

        public void ChangeColorToEraser()
        {
            ChangeColorTo(byteColorIndex.White);
            m_selectedButton = m_whiteButton;
            m_selectedButton.image.color = Color.green;
        }

        public void ChangeColorToGreen()
        {
            ChangeColorTo(byteColorIndex.Green);
            m_selectedButton = m_greenButton;
            m_selectedButton.image.color = Color.green;
        }

        private void ChangeColorTo(byte value)
        {
            // With no live pencil, as after release, this returns at once: the colour, slider and
            // previous button keep their state.
            if (!m_currentDesktopPencilBehaviour)
                return;
            m_currentDesktopPencilBehaviour.m_colorV2 = value;
            m_currentColor = value;
            if(value == byteColorIndex.White)
            {
                m_currentDesktopPencilBehaviour.scaleOfPencil = m_currentEraserSize;
                // Setting Slider.value can raise its onValueChanged. If ChangePencilSize is bound
                // there, it stores the same size under the new colour, since m_colorV2 is already
                // updated.
                m_sliderForPencilSize.value = m_currentEraserSize;
            }
            else
            {
                m_currentDesktopPencilBehaviour.scaleOfPencil = m_currentPencilSize;
                m_sliderForPencilSize.value = m_currentPencilSize;
            }

            m_selectedButton.image.color = Color.white;
        }

        public void ChangePencilSize(float value)
        {
            if (!m_currentDesktopPencilBehaviour)
                return;
            // The size goes to the eraser or pen slot by the pencil's current colour. Example: 7.6
            // while erasing stores 8 as the eraser size and leaves the pen size alone.
            if (m_currentDesktopPencilBehaviour.m_colorV2 == byteColorIndex.White)
            {
                m_currentEraserSize = Mathf.RoundToInt(value);
            }else
            {
                m_currentPencilSize = Mathf.RoundToInt(value);
            }
            m_currentDesktopPencilBehaviour.scaleOfPencil = Mathf.RoundToInt(value);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Removes the static subscriptions made in Awake, so the events no longer reference
            // this destroyed object.
            VSPlayer.OnAfterSwitchingToVr -= UnDisplayNotification;
            VSPlayer.OnAfterSwitchingToDesktop -= DisplayNotification;
        }
    }
}
