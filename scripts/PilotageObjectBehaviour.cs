/*
 * Gives a mesh object hover, selection and drag feedback driven by a HandObjectSelecter. Each
 * Update reads that selecter's hovered, selected and dragged objects and derives one state for
 * this object: dragged first, then selected, then hovered, else NONE. It creates a label on
 * entering hover and a DrawAxis component on entering selection. DetectStatusChanging then removes
 * whatever the new state doesn't keep and records the state for next frame's change check, and
 * ApplyMaterial swaps the material to match. Without a selecter set, every getter returns null and
 * the state stays NONE.
 */
using UnityEngine;
public class PilotageObjectBehaviour : MonoBehaviour, IPilotable
{
    private enum State
    {
        HOVERED = 0,
        SELECTED = 1,
        DRAGGED = 2,
        HANGED = 3,
        NONE = 4
    }

    [Header("Define object's behaviour")]
    [Tooltip("Define if user can select and interact with object")]
    public bool isPilotable;
    public bool isHoverable;
    public bool isSelectable;

    [Tooltip("Define which constraints are applicable to the object")]
    public bool isHangable;

    [Header("Define which constraints are applicable to the object")]
    public bool isConstrained;
    public bool onX;
    public bool onY;
    public bool onZ;

    [Header("Define materials for each situation")]
    private Material defaultMaterial;
    public Material hoveredMaterial;
    public Material selectedMaterial;
    public Material hangedMaterial;
    PilotageObjectBehaviour.State m_status = PilotageObjectBehaviour.State.NONE;
    PilotageObjectBehaviour.State m_previousFrameStatus = PilotageObjectBehaviour.State.NONE;
    DrawAxis m_axisDrawer;
    GameObject etiquettePrefab;
    GameObject m_etiquetteInstance;

    //Here to get currently hovered object
    [SerializeField]
    private HandObjectSelecter m_pilotageHandManager;


    void Awake()
    {
        // Caches the starting material so the NONE state can put it back.
        defaultMaterial = gameObject.GetComponent<MeshRenderer>().material;
        etiquettePrefab = Resources.Load<GameObject>("Etiquette");
    }

    public GameObject GetHoveredGameObject()
    {
        if (m_pilotageHandManager)
        {
            return m_pilotageHandManager.hoveredGameObject;
        }
        return null;
    }

    public GameObject GetSelectedGameObject()
    {
        if (m_pilotageHandManager)
        {
            return m_pilotageHandManager.selectedGameObject;
        }
        return null;
    }

    //UPDATE()

    void Update()
    {
        //Update object's status
        GameObject currentHoveredGameObject = GetHoveredGameObject();
        GameObject currentSelectedGameObject = GetSelectedGameObject();
        GameObject currentDraggedGameObject = GetDraggedGameObject();

        bool isCurrentGameObjectHovered = (currentHoveredGameObject && currentHoveredGameObject == this.gameObject);
        bool isCurrentGameObjectSelected = (currentSelectedGameObject && currentSelectedGameObject == this.gameObject);
        bool isCurrentGameObjectDragged = (currentDraggedGameObject && currentDraggedGameObject == this.gameObject);

        // Dragging counts only when isConstrained is set; isPilotable plays no part here.
        if (isConstrained && isCurrentGameObjectDragged)
        {
            m_status = State.DRAGGED;
        }
        else if (isSelectable && isCurrentGameObjectSelected)
        {
            m_status = State.SELECTED;
            OnSelection();
        }
        else if (isHoverable && isCurrentGameObjectHovered)
        {
            m_status = State.HOVERED;
            //OnMouseEnter
            if (OnStatusChanged() && !m_etiquetteInstance)
            {
                m_etiquetteInstance = Object.Instantiate(etiquettePrefab, this.gameObject.transform.position, Quaternion.identity, this.transform);

            }
        }
        else
        {
            m_status = State.NONE;
        }

        DetectStatusChanging();

        //Lastly Update this object's material w/ its status
        ApplyMaterial();
    }

    void DetectStatusChanging()
    {
        // The label survives while SELECTED or HOVERED, and the axis drawer while SELECTED or
        // DRAGGED. Going from DRAGGED back to SELECTED therefore keeps any existing drawer, and
        // OnSelection adds none.
        if (m_status != State.SELECTED && m_status != State.HOVERED)
        {
            Destroy(m_etiquetteInstance);
        }
        if (m_status != State.SELECTED && m_status != State.DRAGGED)
        {
            Destroy(m_axisDrawer);
        }

        // Must run after the state checks in Update, since OnStatusChanged reads this value as the
        // previous frame's state.
        m_previousFrameStatus = m_status;
    }

    bool OnStatusChanged()
    {
        return (m_previousFrameStatus != m_status);
    }

    void ApplyMaterial()
    {
        switch (m_status)
        {
            default:
                break;
            case State.NONE:
                {
                    this.gameObject.GetComponent<MeshRenderer>().material = defaultMaterial;
                    break;
                }
            case State.HOVERED:
                {
                    this.gameObject.GetComponent<MeshRenderer>().material = hoveredMaterial;
                    break;
                }
            case State.SELECTED:
                {
                    this.gameObject.GetComponent<MeshRenderer>().material = selectedMaterial;
                    break;
                }
            // A dragged object shows the selected material.
            case State.DRAGGED:
                {
                    this.gameObject.GetComponent<MeshRenderer>().material = selectedMaterial;
                    break;
                }
            case State.HANGED:
                {
                    this.gameObject.GetComponent<MeshRenderer>().material = hangedMaterial;
                    break;
                }
        }
    }


    public void SetPilotageHandManager(UnityEngine.MonoBehaviour instance)
    {
        // The cast throws if the given component is not a HandObjectSelecter.
        m_pilotageHandManager = (HandObjectSelecter)instance;
    }

    public GameObject GetDraggedGameObject()
    {
        if (m_pilotageHandManager)
        {
            return m_pilotageHandManager.m_draggedObject;
        }
        return null;
    }

    //DRAG
    public void OnDrag(Vector3 targetPosition)
    {
        if (isPilotable)
        {
            // Moves the object in world space, and only when isPilotable is set.
            this.gameObject.transform.position = targetPosition;
        }
    }

    //SELECTION
    public void OnSelection()
    {
        // Adds DrawAxis only on the frame the state changes and only when none exists.
        if (OnStatusChanged() && !m_axisDrawer)
        {
            m_axisDrawer = this.gameObject.AddComponent<DrawAxis>();


        }
    }
}
