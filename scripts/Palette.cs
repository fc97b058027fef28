/*
 * Controls a palette that shows one category of tools at a time and keeps a history of opened
 * categories. Start and the public AnimationEnding re-enable the anchors, trash can, scrollbar and
 * laser tool objects, then open the first category. Category switches go through ChangeCategory,
 * which disables the other categories, flags the serializable behaviour and fires
 * onCategoryChanged. OnEnable and OnDisable fire the static instantiation and destruction actions.
 * IndexOfOpenedCategory is the serialized entry point that drives ChangeCategory through the
 * history.
 */
using System.Collections.Generic;
using CYLARIA.Interaction;
using UnityEngine;
using VS.Interaction;
using System;
using Script.Serialization.Objects;
using static Script.Serialization.Objects.SerializableObjectBehaviour;
using Script.Serialization;
using UnityEngine.Events;


public class Palette : MonoBehaviour
{
    
    public static UnityAction onPaletteInstantiation;
    public static UnityAction onPaletteDestruction;
    public static UnityAction<int> onCategoryChanged;
    
    [SerializeField] public List<GameObject> m_visibleAnchorage = new List<GameObject>();

    [SerializeField] private Category[] m_categories;
    [SerializeField] private ToolBehaviour[] m_toolBehaviours;
    [SerializeField] private Rigidbody m_rigidBody;
    [SerializeField] private Category m_activeCategory;
    [SerializeField] private SerializableObjectBehaviour m_serializableBehaviour;
    [SerializeField] private GameObject m_trashCan;
    [SerializeField] private GameObject m_scrollbar;
    [SerializeField] private GameObject m_laserToolAnchor;
    [SerializeField] private PaletteUtility m_paletteUtility;
    private readonly Vector3 m_scaleAtStart = new Vector3(0.75f, 0.75f, 0.75f);
    private int m_activeCategoryIndex;
    
    private List<int> m_listOfOrderedChanges = new List<int>();
    private int m_currentIndexOfChange = -1;


    /// <summary>
    /// Setting this to the open index steps back through the change history. A new index moves
    /// forward and is recorded at the cursor: appended past the list end, stored over the entry
    /// there otherwise. Values index m_categories and must be in range.
    /// </summary>
    [SerializableEvent]
    public byte IndexOfOpenedCategory
    {
        // Cast to byte, so the property carries indices 0 to 255 only.
        get => (byte)m_activeCategoryIndex;
        set
        {
            if (value == m_activeCategoryIndex)
            {
                // A cursor outside the history, such as -1 after stepping back past the first
                // entry, turns repeated requests into no-ops.
                if (m_currentIndexOfChange < 0 || m_currentIndexOfChange >= m_listOfOrderedChanges.Count)
                    return;
                    
                // Example: history [0, 2], cursor 1, category 2 open. Setting 2 moves the cursor
                // to 0 and opens category 0. Setting 0 moves it to -1 and opens category 0 through
                // the fallback. A third request returns early.
                m_currentIndexOfChange--;
                ChangeCategory(m_categories[m_currentIndexOfChange < 0 ? 0 : m_listOfOrderedChanges[m_currentIndexOfChange]]);
            }
            else
            {
                m_currentIndexOfChange++;

                // Entries past the cursor are kept rather than truncated; only the slot at the
                // cursor is overwritten.
                if (m_currentIndexOfChange >= m_listOfOrderedChanges.Count)
                    m_listOfOrderedChanges.Add(value);
                else
                    m_listOfOrderedChanges[m_currentIndexOfChange] = value;

                ChangeCategory(m_categories[value]);
            }
            
        }
    }


    private void Start()
    {
        if(!m_serializableBehaviour)
            m_serializableBehaviour = GetComponent<SerializableObjectBehaviour>();

        AnimationEnding();
    }
    private void OnEnable()
    {
        m_rigidBody.velocity = Vector3.zero;
        m_rigidBody.angularVelocity = Vector3.zero;

        // Each enable clears the rigidbody motion and resets the scale to 0.75, so the palette
        // reappears still and at its starting size.
        transform.localScale = m_scaleAtStart;
        
        onPaletteInstantiation?.Invoke();
    }

    private void OnDisable()
    {
        onPaletteDestruction?.Invoke();
    }

    public void ChangeCategory(Category newSelectedCategory)
    {
        // Reselecting the active category returns early, so no flag is raised and no event fires.
        if (m_activeCategory == newSelectedCategory)
            return;

        for (int i = 0; i < m_categories.Length; i++)
        {
            var category = m_categories[i];
            // Only categories that are still enabled are switched off; the matching one records
            // its array index as the active one.
            if (category != newSelectedCategory && category.enabled)
            {
                category.enabled = false;
            }
            else if (category == newSelectedCategory)
            {
                m_activeCategoryIndex = i;
                m_activeCategory = newSelectedCategory;
            }
        }

        // A category not found in m_categories is still enabled here, but the index and
        // m_activeCategory keep their previous values.
        newSelectedCategory.enabled = true;

        if(m_serializableBehaviour)
            m_serializableBehaviour.RaiseEventMessageFlag();
        
        onCategoryChanged?.Invoke(m_activeCategoryIndex);
    }

    public ToolBehaviour[] GetCurrentToolBehaviours() => m_toolBehaviours;


    private void ActivateVisibleAnchors()
    {
        foreach (var e in m_visibleAnchorage)
        {
            e.SetActive(true);
        }
    }
    /// <summary>
    /// On animation ending, reactivate some gameobjects if needed
    /// </summary>
    public void AnimationEnding()
    {
        EnableCategoryButtons();
        ActivateVisibleAnchors();
        EnableTrashCan();
        EnableScrollbar();
        EnableLaserTool();
        // Opens category 0 last, which needs m_categories to be non-empty; nothing fires if
        // category 0 is already active.
        ChangeCategory(m_categories[0]);
    }

    private void EnableTrashCan()
    {
        if (!m_trashCan)
            return;
        
        m_trashCan.SetActive(true);
    }
    
    private void EnableScrollbar()
    {
        if (!m_scrollbar)
            return;
        
        m_scrollbar.SetActive(true);
    }

    private void EnableCategoryButtons()
    {
        // Unlike the optional objects below, m_paletteUtility has no null check and must be
        // assigned.
        foreach (var  e in m_paletteUtility.m_categoryAnchorage)
        {
            e.SetActive(true);
        }
    }


    private void EnableLaserTool()
    {
        if (!m_laserToolAnchor)
            return;
        
        m_laserToolAnchor.SetActive(true);
    }

    public Category GetCategoryByIndex(int index)
    {
        // An out-of-range index logs an error and returns null instead of throwing.
        if (index < 0 || index >= m_categories.Length)
        {
            Debug.LogErrorFormat("index Out of Bounds");
            return null;
        } 
           

        return m_categories[index];
    }
}
