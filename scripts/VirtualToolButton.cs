/*
 * A button for one tool slot of the displayed category: the index of its slot in the hierarchy
 * picks the tool from the palette category's list. Create spawns that tool in front of the
 * player's head. If no palette exists, it builds a temporary one at the origin and destroys it
 * afterwards. Show toggles the tool's in-world highlight through HandPosesOnHover. Both first make
 * the shown category active in the palette and retry with a forced activation when no tool is
 * found.
 */
using Script;
using Script.Interaction.Tools;
using Script.General.Managers;
using Script.IHM;
using UnityEngine;
using UnityEngine.UI;
using VS.Interaction;
using VS.Util;

public class VirtualToolButton : UIAssistanceButton
{
    [SerializeField] private bool m_overrideCanBeCreated = false;
    
    /// <summary>
    /// True when the category whose sprites are on the buttons is the one active in the VR palette.
    /// </summary>
    public bool IsDisplayedInVr => m_virtualPalette.m_activeCategory == m_virtualPalette.m_shownCategory;

    /// <summary>
    /// A sprite that appears in the sprite list of virtual category 2 marks the tool as
    /// non-creatable unless overridden. A category must exist at index 2.
    /// </summary>
    public bool CantBeCreated
        => m_virtualPalette.GetCategoryFromIndex(2).Sprites.Contains(m_image.sprite)
           && !m_overrideCanBeCreated;

    /// <summary>
    /// Crée le tool actuel dans la scène
    /// </summary>
    public void Create()
    {
        
        //Destroy the contextual menu
        if (s_contextualMenu)
        {
            s_contextualMenu.Destroy();
        }

        // Records that the palette was created here, so it is removed at the end.
        var removePaletteWhenDone = false;
        var palette = GetPalette();
        if (!palette)
        {
            palette = m_virtualPalette.InstantiatePaletteFarAway();
            if (!palette)
            {
                return;
            }

            removePaletteWhenDone = true;
        }
        
        if (!TryToFindToolWithCategoryActivationFromCreation(palette, out var tool))
        {
            return;
        }
        
        // License check by the tool object's name; on failure a localized notification is shown
        // for 6 seconds.
        if(tool != null && !GlobalManager.Instance.LearningManager.ObjectHasLicensePermits(tool.name))
        {
            NotificationManager.Get().CreateTemporaryNotification(LocalizationUtil.GetLocalizedString("Tablette", "NoVRLearningLicense"), 6f);
            return;
        }
        
        if (!tool.CanInstantiate)
        {
            // A tool that cannot be instantiated is spawned only to run OnActivate on each ITool
            // with the left hand. Destroy is deferred, so the calls run on a live object.
            var toolInstance = Instantiate(tool.m_currentToolPrefab);
            foreach (var hapticFeedBackTool in toolInstance.GetComponents<ITool>())
            {
                hapticFeedBackTool.OnActivate(VSPlayer.Instance.leftHand as VSHand);
            }

            Destroy(toolInstance);
        }
        else
        {
            Transform playerTransform;
            Transform hmdTransform;
            if (InputManager.IsVRMode())
            {
                playerTransform = VSPlayer.Instance.transform;
                hmdTransform = VSPlayer.Instance.hmdTransform;
            }
            else
            {
                Debug.LogWarning("Not in VR mode");
                return;
            }
        
            //placement 30 cm devant en faisant attention à pas le mettre dans le sol (en projetant les vecteurs sur le plan horizontal)
            var Headforwardprojonplan = Vector3.ProjectOnPlane(hmdTransform.forward, Vector3.up).normalized;
            var finalPosition = hmdTransform.position - Vector3.up * 0.25f + Headforwardprojonplan * 0.35f;

            // Parented to the player transform, so the tool moves with the play area.
            var toolPrefab = Instantiate(tool.m_currentToolPrefab, 
                finalPosition, Quaternion.identity, playerTransform);
            // Only yaw is applied, so the tool faces along the horizontal head direction.
            toolPrefab.transform.rotation = Quaternion.LookRotation(Headforwardprojonplan);

            //Tools should be automatically added to list when instantiated in the scene.
            var toolBehaviour = toolPrefab.GetComponent<ToolBehaviour>();
            if (toolBehaviour)
            {
                toolBehaviour.AddToListOfCurrentTools();
            }
        }

        if (removePaletteWhenDone)
        {
            GameObjectUtil.Destroy(palette.gameObject);
        }
    }

    public void Activate()
    {
    }

    private bool TryToFindToolWithCategoryActivation(Palette palette, out ToolBehaviour tool)
    {
        // Makes the shown category active first; this is a no-op if it already is.
        m_virtualPalette.ActivateCategoryFromIndex(m_virtualPalette.m_shownCategory);
        
        //otherwise get tool
        tool = GetToolToShow(palette);

        if (!tool)
        {
            // The retry uses ForceActivate, which calls palette.ChangeCategory even when the
            // indices already match.
            m_virtualPalette.ForceActivateCategoryFromIndex(m_virtualPalette.m_shownCategory);
            tool = GetToolToShow(palette);
            if (!tool)
            {
                return false;
            }
        }

        return true;
    }

    private bool TryToFindToolWithCategoryActivationFromCreation(Palette palette, out ToolBehaviour tool)
    {
        m_virtualPalette.ActivateCategoryFromIndex(m_virtualPalette.m_shownCategory);

        // Reads the tool straight from the category at the shown index, unlike GetToolToShow,
        // which reads the palette's current tools.
        tool = GetTool(palette, m_virtualPalette.m_shownCategory);

        if (!tool)
        {
            m_virtualPalette.ForceActivateCategoryFromIndex(m_virtualPalette.m_shownCategory);
            tool = GetTool(palette, m_virtualPalette.m_shownCategory);
            if (!tool)
            {
                return false;
            }
        }

        return true;
    }


    public override void Show()
    {
        //Destroy the contextual menu
        if (s_contextualMenu)
        {
            s_contextualMenu.Destroy();
        }
        
        var palette = GetPalette();
        if (!palette)
        {
            ResetImage();
            return;
        }

        // Captured before the lookup below, which can change m_activeCategory and so this value.
        var showingInVr =  IsDisplayedInVr;
        
        if (!TryToFindToolWithCategoryActivation(palette, out var tool))
        {
            return;
        }

        var handPosesOnHover = tool.gameObject.GetComponent<HandPosesOnHover>();
        if (!handPosesOnHover)
        {
            return;
        }

        // Resyncs the local flag from the tool's actual highlight state.
        m_isHighlighted = handPosesOnHover.IsHighlighted;

        // Trace: highlighted and shown stops the highlight, and the flag goes true to false. Not
        // highlighted starts it, and the flag goes false to true. Highlighted but in another
        // category starts it again, and the flag is cleared then flipped back to true. Afterwards
        // the flag matches whether highlighting is on.
        if (m_isHighlighted && showingInVr)
        {
            handPosesOnHover.StopHighlighting();
            handPosesOnHover.RemoveSteamVrHighlight();
        }
        else
        {
            handPosesOnHover.StartHighlighting();
            handPosesOnHover.AddSteamVrHighlight();
            if (m_isHighlighted)
            {
                m_isHighlighted = !m_isHighlighted;
            }
        }
        
        m_isHighlighted = !m_isHighlighted;
        // The base class tints the button from the new flag.
        base.Show();
    }

    public ToolBehaviour GetTool(Palette palette, int index)
    {
        var currentTools = palette.GetCategoryByIndex(index).GetTools();

        // A slot past the end of the category's tool list is empty and returns null. The palette
        // must have a category at the index.
        if (transform.GetSiblingIndex() >= currentTools.Count)
        {
            return null;
        }

        var tool = currentTools[transform.GetSiblingIndex()];

        if (tool == null)
        {
            return null;
        }

        return tool.GetComponent<ToolBehaviour>();
    }

    private ToolBehaviour GetToolToShow(Palette palette)
    {
        var currentTools = palette.GetCurrentToolBehaviours();

        if (transform.GetSiblingIndex() >= currentTools.Length)
        {
            return null;
        }

        var tool = currentTools[transform.GetSiblingIndex()];

        // Turns a destroyed tool into a real null.
        return tool ? tool : null;
    }

    public override void ResetImage()
    {
        // A button that is not highlighted has nothing to reset.
        if (!m_isHighlighted)
        {
            return;
        }
        
        base.ResetImage();
    }

    public override void Reinitialize()
    {
        base.Reinitialize();
        // Only highlighted buttons re-run Show, which re-reads the tool's real highlight state and
        // toggles from there.
        if (!m_isHighlighted)
        {
            return;
        }
        
        Show();
    }
}
