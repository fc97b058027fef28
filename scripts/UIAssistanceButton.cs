/*
 * Base button for the virtual palette UI: a Selectable that turns a shader outline on while
 * hovered, shows a tooltip, and tints its image material from a highlight flag. A single
 * contextual menu is shared by all instances through a static field. Every pointer release closes
 * it, and a right-click spawns a new one under the configuration menu and asks it to build actions
 * for this button. Subclasses override Show, Reinitialize and ResetImage to act on palette tools
 * and categories.
 */
using Script.CONFIGURATION;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using VS.Interaction;
using VS.Util;

public class UIAssistanceButton : Selectable
{
    [SerializeField]
    protected GameObject menuPrefab;
    [SerializeField]
    private ConfigurationMenu m_menu;
    
    [FormerlySerializedAs("image")]
    [SerializeField]
    protected Image m_image;
    /// <summary>
    /// Cached from the image in Awake. Each tint method fetches it again if it is still missing and
    /// does nothing if the image has none.
    /// </summary>
    private Material m_mat;
    /// <summary>
    /// Shader property ID computed once and shared by all instances, so SetFloat skips a string
    /// lookup on each hover.
    /// </summary>
    private static readonly int IsOutlineEnabled = Shader.PropertyToID("_IsOutlineEnabled");
    /// <summary>
    /// Static, so at most one contextual menu is referenced across all buttons at a time.
    /// </summary>
    protected static UIContextualMenuBehaviour s_contextualMenu;
    
    public bool m_isHighlighted;
    [SerializeField]
    protected Color m_shownMaterialTint;
    private Color m_standardTint;
    
    [SerializeField]
    protected VirtualPaletteBehaviour m_virtualPalette;

    [SerializeField] private ButtonTooltips m_tooltips;
    
    
    protected override void Awake()
    {
        base.Awake();
        m_mat = m_image.material;
    }

    protected override void Start()
    {
        // Falls back to a ButtonTooltips on the same object when none is assigned in the
        // inspector.
        if (!m_tooltips)
        {
            m_tooltips = GetComponent<ButtonTooltips>();
        }
    }
    

    public override void OnPointerDown(PointerEventData eventData)
    {
       base.OnPointerDown(eventData);
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        
        // Any release, left or right, closes the menu that is already open before a new one may be
        // opened.
        if (s_contextualMenu)
        {
            GameObjectUtil.Destroy(s_contextualMenu.gameObject);
        }

        if (eventData.button == PointerEventData.InputButton.Right)
        {
            // The menu is placed at the world point hit by the press raycast and parented to the
            // configuration menu. The prefab must carry a UIContextualMenuBehaviour.
            s_contextualMenu = Instantiate(menuPrefab, eventData.pointerPressRaycast.worldPosition,
                Quaternion.identity, m_menu.transform).GetComponent<UIContextualMenuBehaviour>();
            s_contextualMenu.GenerateMenu(this);
        }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData); 

        m_mat.SetFloat(IsOutlineEnabled, 1f);

        if (m_tooltips)
        {
            m_tooltips.DisplayTooltip();
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);

        m_mat.SetFloat(IsOutlineEnabled, 0f);

        if (m_tooltips)
        {
            m_tooltips.HideTooltip();
        }
    }

    protected virtual void Update()
    {
        // Runs every frame: a slot without a sprite becomes fully transparent, so empty tool slots
        // draw nothing.
        m_image.color = m_image.sprite ? Color.white : Color.clear;
    }

    public virtual void Show()
    {
        ChangeMaterialTintAccordingToHighlight();
    }

    public void SetTooltipText(string text)
    {
        if (!m_tooltips)
        {
            return;
        }
        m_tooltips.SetText(text);
    }

    public virtual void ChangeMaterialTintAccordingToHighlight()
    {
        // Highlighted gives the shown tint; otherwise the tint is white.
        if (m_isHighlighted)
        {
            ChangeMaterialTintToShown();

            return;
        }
        
        ChangeMaterialTintToStandard();
    }

    public virtual void ChangeMaterialTintTo(Color color)
    {
        if (!m_mat)
        {
            m_mat = m_image.material;
        }
        if(m_mat)
        {
            m_mat.color = color;
        }
    }
    
    public virtual void ChangeMaterialTintToStandard()
    {
        if (!m_mat)
        {
            m_mat = m_image.material;
        }
        if(m_mat)
        {
            m_mat.color = Color.white;
        }
    }

    public virtual void ChangeMaterialTintToShown()
    {
        
        if (!m_mat)
        {
            m_mat = m_image.material;
        }
        if(m_mat)
        {
            m_mat.color = m_shownMaterialTint;

        }
    }

    protected Palette GetPalette()
    {
        var palette = UserManager.GetInstanceOfPalette();
        // Turns a destroyed Unity object into a real null, so callers can rely on plain null
        // checks.
        return palette ? palette : null;
    }

    
    protected override void OnDestroy()
    {
        // Sets the material back to white when the button is destroyed.
        ChangeMaterialTintToStandard();
        base.OnDestroy();
    }

    public virtual void Reinitialize()
    {
        
    }

    public virtual void ResetImage()
    {
        // The flag is cleared before tinting; derived overrides check it first and may skip the
        // reset.
        m_isHighlighted = false;
        ChangeMaterialTintToStandard();
    }
    
    
}
