/*
 * Colors a measurement point by its state: idle uses the point's own color, or green if there is
 * none; hovered is blue; selected is cyan. Selection follows the ActionMenuGenerator's menu. When
 * the menu is created, the point is selected and sent to the toolbar's MeasureCreationBehaviour,
 * and the menu is destroyed right away unless the line drawer is owned locally. Delete and modify
 * requests go through that same behaviour.
 */
using Script.Interaction.SelectionSystem.Raycast;
using Script.IHM.Desktop.Toolbar;
using Script;
using UnityEngine;
using Player = Script.VSPlayer;

public class VSPointBehaviour : MonoBehaviour
{
    private Color m_hoveredColor = Color.blue;
    private Color m_clickedColor = Color.cyan;
    private Color m_idleColor = Color.green;
    private Color m_savedColor;

    private bool m_isSelected;

    /// <summary>
    /// Should be set before Start, which reads its color; a null Point keeps the default idle
    /// color.
    /// </summary>
    public VSPoint Point
    {
        get;
        set;
    }

    [SerializeField] private Renderer m_renderer;
    [SerializeField] private GameObject m_keyPlanVisual;
    private MeasureCreationBehaviour m_desktopMeasureCreationBehaviour;

    
    /// <summary>
    /// If there is no ActionMenuGenerator, an error is logged and no menu handlers are added.
    /// </summary>
    private void Start()
    {
        m_idleColor = Point?.Color ?? m_idleColor;
        if(!m_renderer)
        {
            m_renderer = GetComponent<Renderer>();

        }
        m_savedColor = m_idleColor;
        var generator = GetComponent<ActionMenuGenerator>();
        if(!generator)
        {
            Debug.LogError("No Action Menu Generator");
            return;

        }
        // ActivateMeasureBehaviour must run before the assignment below, because it is what sets
        // m_desktopMeasureCreationBehaviour.
        generator.OnMenuCreated += () =>
        {
            OnSelected();
            ActivateMeasureBehaviour();
            if (Point.m_parentLine.LineDrawer.IsMine)
            {
                m_desktopMeasureCreationBehaviour.m_selectedMenuDesktopInstance = generator.InstanceOfMenu;
            }
            else
            {
                generator.DestroyCurrentInstance();
            }
            
           
        };
        generator.OnMenuDestroyed += OnUnselected;
    }


    public void OnSelected()
    {
        if(!m_renderer)
        {
            return;

        }
        m_renderer.material.color = m_clickedColor;
        m_isSelected = true;
    }

    public void OnUnselected()
    {
        if (!m_renderer)
        {
            return;

        }
        m_renderer.material.color = m_idleColor;
        m_isSelected = false;
    }

    /// <summary>
    /// Saves the current color so it can be restored when the hover ends. Hover is ignored while
    /// the point is selected so the selection color stays.
    /// </summary>
    public void HoveredBeginByPickingSensor()
    {
       
        if (m_isSelected || !m_renderer)
        {
            return;

        }
        
        var material = m_renderer.material;
        m_savedColor = material.color;

        material.color = m_hoveredColor;
    }
    public void HoveredEndByPickingSensor()
    {
        if (m_isSelected || !m_renderer)
        {
            return;

        }

        m_renderer.material.color = m_savedColor;
    }

    
    /// <summary>
    /// Relies on ActivateMeasureBehaviour having already found the behaviour.
    /// </summary>
    public void DeletePoint()
    {
        m_desktopMeasureCreationBehaviour.DeletePoint(this);
    }

    public void ModifyPoint()
    {
        m_desktopMeasureCreationBehaviour.ModifyPoint(this);
    }

    /// <summary>
    /// Finds the measure behaviour on the desktop toolbar and activates the "Mesureur" cell if its
    /// object is inactive, then hands this point over through OnClicked.
    /// </summary>
    public void ActivateMeasureBehaviour()
    {

        
        var toolbar = Player.Instance.GetDesktopToolbar();
        if(!toolbar)
        {
            Debug.LogError("Couldn't find toolbar behavior");
            return;
        }
        m_desktopMeasureCreationBehaviour = toolbar.GetToolbarComponent<MeasureCreationBehaviour>();
        if(!m_desktopMeasureCreationBehaviour)
        {
            m_desktopMeasureCreationBehaviour = toolbar.GetToolbarComponent<MeasureCreationBehaviour>();
            if (!m_desktopMeasureCreationBehaviour)
            {
                Debug.LogError("Couldn't find mesure creation behavior");
                return;
            }
        }

        if(!m_desktopMeasureCreationBehaviour.gameObject.activeInHierarchy)
        {
            toolbar.SetDesktopCellActive("Mesureur");
        }
        m_desktopMeasureCreationBehaviour.OnClicked(this);
    }

    /// <summary>
    /// m_keyPlanVisual must be assigned in the inspector.
    /// </summary>
    public void SetKeyPlanVisible(bool isVisible)
    {
        m_keyPlanVisual.SetActive(isVisible);
    }
}
