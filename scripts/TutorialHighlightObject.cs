/*
 * Highlights tutorial objects and shows SteamVR controller button hints while the player is inside
 * its trigger, or when ShowTooltips and HideTooltips are called directly. Start collects the
 * renderers to highlight, optionally adding each player hand's hover sphere, and records their
 * current materials in a parallel list. Showing swaps the renderers to the highlight material and
 * starts a coroutine that toggles between the highlight and the recorded materials. It also clears
 * all hints on every hand and shows one hint per HandAction entry. Hiding stops the coroutines,
 * restores the recorded materials and hides those hints, and OnDisable does the same.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VS;
using UnityEngine;
using UnityEngine.Serialization;
using Valve.VR;
using Valve.VR.InteractionSystem;
using static VS.Interaction.VSHand;
using WebSocketSharp;
using Vuplex.WebView;

public class TutorialHighlightObject : MonoBehaviour
{

    [SerializeField] private bool m_showAndHideTooltipsWhenTriggered = true;
    

    [SerializeField] private Material m_hightlightMat;

    /// <summary>
    /// Filled in Start with one entry per renderer in m_objectsToHighlight, in the same order, and
    /// ChangeMaterial pairs the two lists by index.
    /// </summary>
    private readonly List<Material> m_standardMaterials = new List<Material>();

    [Tooltip("Other objects which are not controllers inputs. If not empty, the 'highlight Mat' need to be set")]
    [SerializeField] private List<Renderer> m_objectsToHighlight = new List<Renderer>();

    [Tooltip("True if we want to highlight the spheres. If true, the 'highlight Mat' need to be set")]
    [SerializeField] private bool m_handSphereHint = false;

    [Tooltip("In Seconds")]
    public float BlinkingPeriod = 1;
    /// <summary>
    /// Records which of the two looks the renderers currently have, so that Blinking can flip it.
    /// </summary>
    private bool m_isStandardMaterial = true;
    private float m_timeSinceLastChange;

    [SerializeField] private HandObject[] m_objectDictionary;
    [FormerlySerializedAs("m_dictionary"), SerializeField] private HandAction[] m_actionDictionary;

    /// <summary>
    /// A non-null value means blinking is active, and ShowTooltips, HideTooltips and OnDisable use
    /// it as the on/off flag.
    /// </summary>
    private IEnumerator m_coroutine;

    [SerializeField] private AudioSource m_audioSource;


    #region Built-in Methods


    void Start()
    {
        // Hover spheres join the list only when a highlight material is set, because
        // ChangeMaterial assigns that material to every listed renderer.
        if (m_handSphereHint == true && m_hightlightMat)
        {
            foreach (var player_hand in Player.instance.hands)
            {
                if (player_hand.hoverSphereTransform)
                {
                    var renderer = player_hand.hoverSphereTransform.gameObject.GetComponent<Renderer>();

                    if (renderer && renderer.material)
                    {
                        m_objectsToHighlight.Add(renderer);
                    }
                }
            }
        }

        // Saves the material each renderer has at this moment, so restoring puts back exactly this
        // one. Renderers added after Start have no saved entry.
        for (int i = 0; i < m_objectsToHighlight.Count; i++)
        {
            m_standardMaterials.Add(m_objectsToHighlight[i].material);
        }

        if (!m_audioSource)
        {
            m_audioSource = GetComponent<AudioSource>();
        }

    }

    /// <summary>
    /// Maps a SteamVR input source to the Player's left or right Hand. Any other source, or a
    /// missing Player instance, gives null, which the hint methods treat as nothing to do.
    /// </summary>
    Hand LinkInputSourceToPlayerHand(SteamVR_Input_Sources source)
    {
        if (!Player.instance)
        {
            return null;
        }

        Hand tmpHand = null;

        switch (source)
        {
            case SteamVR_Input_Sources.LeftHand:
                tmpHand = Player.instance.leftHand;
                break;
            case SteamVR_Input_Sources.RightHand:
                tmpHand = Player.instance.rightHand;
                break;
        }

        return tmpHand;
    }

    void ShowButtonHint(HandAction pair)
    {
        var hand = LinkInputSourceToPlayerHand(pair.m_source);

        // Always shows the button hint. A text hint is added only when the action's short name has
        // a known label.
        if (hand)
        {
            ControllerButtonHints.ShowButtonHint(hand, new[] { pair.m_action });
            string text_hint = TooltipTextAccordingToAction(pair.m_action);
            if (!text_hint.IsNullOrEmpty())
            {
                ControllerButtonHints.ShowTextHint(hand, pair.m_action, text_hint);
            }
        }
    }

    void ShowObjectHint(HandObject pair)
    {
    }

    /// <summary>
    /// Plays the audio clip only when newstate is true, and only if both an AudioSource and a clip
    /// are present.
    /// </summary>
    private void PlayValidationClip(SteamVR_Action_Boolean fromaction,SteamVR_Input_Sources fromsource,bool newstate)
    {
        if (newstate && m_audioSource && m_audioSource.clip)
        {
            m_audioSource.Play();
        }
    }

    void HideButtonHint(HandAction pair)
    {
        var hand = LinkInputSourceToPlayerHand(pair.m_source);

        if (hand)
        {
            ControllerButtonHints.HideButtonHint(hand, new[] { pair.m_action });
            ControllerButtonHints.HideTextHint(hand, pair.m_action);
        }
    }

    void HideObjectHint(HandObject pair)
    {
    }


    #endregion




    #region Custom Methods

    void OnTriggerEnter(Collider other)
    {
        if (m_showAndHideTooltipsWhenTriggered == false)
        {
            return;
        }

        // Only colliders on the layer named Player start the tooltips, and the layer index is
        // looked up by that name on each call.
        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
            this.ShowTooltips();
    }

    public void ShowTooltips()
    {
        // This guard keeps a second call from restarting the blink while one is already running.
        // The hints are still refreshed below.
        if (m_coroutine == null)
        {
            // Switches to the highlight look at once, so the first toggle in Blinking returns to
            // the standard look after BlinkingPeriod.
            ChangeMaterial(false);

            m_coroutine = Blinking(); //To stop it on trigger exit
            StartCoroutine(Blinking());
        }

        ShowAllLocalHint();
    }

    private void ShowAllLocalHint()
    {
        // Clears every hint on all hands first, so hints set elsewhere do not remain beside this
        // object's hints.
        foreach (var hand in Player.instance.hands)
        {
            ControllerButtonHints.HideAllButtonHints(hand);
            ControllerButtonHints.HideAllTextHints(hand);
        }

        foreach (var pair in m_actionDictionary)
        {
            ShowButtonHint(pair);
        }
    }

    /// <summary>
    /// Hides only the actions listed here, whereas showing first clears every hint on the hands.
    /// </summary>
    public void HideAllLocalHint()
    {
        foreach (var pair in m_actionDictionary)
        {
            HideButtonHint(pair);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (m_showAndHideTooltipsWhenTriggered == false)
        {
            return;
        }

        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
            HideTooltips();
    }

    public void HideTooltips()
    {
        if (m_coroutine != null)
        {
            // StopAllCoroutines stops every coroutine on this component, not only the blink.
            StopAllCoroutines();

            ChangeMaterial(true);
            m_coroutine = null;
        }

        HideAllLocalHint();
    }

    /// <summary>
    /// Restoring walks the saved list and skips any index whose saved material or renderer is now
    /// null. Highlighting walks every listed renderer.
    /// </summary>
    private void ChangeMaterial(bool toStandard)
    {
        if (toStandard)
        {
            for (int i = 0; i < m_standardMaterials.Count; i++)
            {
                if (m_standardMaterials[i] && m_objectsToHighlight[i])
                {
                    m_objectsToHighlight[i].material = m_standardMaterials[i];
                }
            }

            m_isStandardMaterial = true;
        }
        else
        {
            for (int i = 0; i < m_objectsToHighlight.Count; i++)
            {
                if (m_objectsToHighlight[i])
                {
                    m_objectsToHighlight[i].material = m_hightlightMat;
                }
            }

            m_isStandardMaterial = false;
        }
    }

    void OnDisable()
    {
        HideAllLocalHint();
        if (m_coroutine != null)
        {
            StopAllCoroutines();

            ChangeMaterial(true);
            m_coroutine = null;
        }
    }

    void OnDestroy()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Adds each frame's deltaTime and flips the look once the total reaches BlinkingPeriod. For
    /// example, with a period of 1 at 60 fps, about 60 frames pass between flips. Any overshoot
    /// past the period is dropped when the total is reset to 0.
    /// </summary>
    private IEnumerator Blinking()
    {
        while (true)
        {
            m_timeSinceLastChange += Time.deltaTime;
            if (m_timeSinceLastChange >= BlinkingPeriod)
            {
                ChangeMaterial(!m_isStandardMaterial);
                m_timeSinceLastChange = 0;
            }

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Maps an action's short name to a label. Names not listed keep the empty starting value, so
    /// ShowButtonHint adds no text hint for them. An exception from GetShortName, such as the
    /// NullReferenceException a null action causes, is written to the console and then rethrown.
    /// </summary>
    string TooltipTextAccordingToAction(SteamVR_Action_Boolean action)
    {
        string handactionToShow = "";

        try
        {
            switch (action.GetShortName())
            {
                case "Attraper":
                    handactionToShow = "Attraper";
                    break;
                case "Activer_ou_Utiliser":
                    handactionToShow = "Identification et lecture";
                    break;
                case "Se_deplacer":
                    handactionToShow = "Se déplacer";
                    break;
                case "Teleportation":
                case "Afficher_rayon_teleportation":
                    handactionToShow = "Se téléporter";
                    break;
                case "Tourner_a_gauche":
                case "Tourner_a_droite":
                    handactionToShow = "Tourner à droite ou à gauche";
                    break;
                case "SwitchTeleportPhysicsNavigation":
                    handactionToShow = "Changer de mode de navigation";
                    break;
                case "Changer_lieu":
                case "NORRINOHome":
                    handactionToShow = "Retourner à l'accueil";
                    break;
                default:
                    break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine($"Error on {action}" + e);
            throw;
        }

        return handactionToShow;
    }

    #endregion
}
