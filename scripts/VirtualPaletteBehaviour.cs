/*
 * Mirrors the in-world VR palette on a flat UI. It keeps the virtual category buttons and tracks
 * two indices: m_activeCategory, the category active in the palette, where -1 means none, and
 * m_shownCategory, the category whose sprites fill the tool buttons. It reacts to the palette's
 * static creation, destruction and category-change events, subscribing in Start and unsubscribing
 * in OnDestroy. Index-based methods check bounds and log on bad input rather than throw. Tool
 * buttons compare the two indices to decide whether their state matches what is shown in VR.
 */
using System.Collections.Generic;
using System.IO;
using Script;
using Script.CONFIGURATION;
using UnityEngine;
using TMPro;
using VS.Interaction;
using Debug = UnityEngine.Debug;


public class VirtualPaletteBehaviour : MonoBehaviour
{
    
    [SerializeField] private GameObject m_palettePrefab;

    /// <summary>
    /// Liste des Virtual Category se trouvant sur ce gameobject.
    /// </summary>
    [SerializeField] private List<VirtualCategory> m_virtualCategories = new List<VirtualCategory>();

    private List<CategoryTools> m_categories = new List<CategoryTools>();
    
    /// <summary>
    /// Chemin d'accès vers les sprites des tool (Path) doit correspondre à quelque chose comme VoxelIncubator/Outils/Sprites_ThumbNails.
    /// </summary>
    public string Path;
    /// <summary>
    /// -1 means no category is active; Start sets it to 0.
    /// </summary>
    public int m_activeCategory = -1;
    /// <summary>
    /// Written by VirtualCategory whenever it puts its sprites on the tool buttons, so it can
    /// differ from the active index.
    /// </summary>
    public int m_shownCategory = 0;

    [SerializeField] private TextMeshProUGUI m_paletteButtonText;

    public void InstantiatePalette()
    {
        // Outside VR mode this does nothing.
        if (!InputManager.IsVRMode())
        {
            return;
        }
        
        // Hands the creation and destruction handlers to UserManager, which decides which one
        // applies.
        UserManager.SwitchPaletteStateWithoutInput(
            OnPaletteCreation,
            OnPaletteDestruction
            );
    }

    /// <summary>
    /// <para>Instantiate palette but far away from the player where no hands could be on the way.</para>
    /// </summary>
    public Palette InstantiatePaletteFarAway()
    {
        if (!InputManager.IsVRMode())
        {
            return null;
        }
        
        // Spawned at the world origin with no parent. The caller owns it and must destroy it, as
        // VirtualToolButton.Create does.
        var palette = Instantiate(m_palettePrefab, Vector3.zero, Quaternion.identity);
        return palette.GetComponent<Palette>();
    }
    public void ActivateCategoryFromIndex(int index)
    {
        // An index that is already active returns early, so Activate is not run twice for the same
        // category.
        if (index == m_activeCategory)
        {
            return;
        }

        if (index < 0 || index >= m_virtualCategories.Count)
        {
            Debug.LogErrorFormat("Index Out of Bounds");
            return;
        }

        m_virtualCategories[index].Activate();
    }

    /// <summary>
    /// Handler for Palette.onCategoryChanged. It only updates the UI and does not call Activate,
    /// which would call palette.ChangeCategory again.
    /// </summary>
    private void ActivateVirtualCategoryOnly(int index)
    {
        if (index == m_activeCategory)
        {
            return;
        }

        if (index < 0 || index >= m_virtualCategories.Count)
        {
            Debug.LogErrorFormat("Index Out of Bounds");
            return;
        }
        
        var nextCategory = m_virtualCategories[index];

        // The previous button's tint is restored only when the old index is valid, so -1 is
        // skipped.
        if (m_activeCategory >= 0 && m_activeCategory < m_virtualCategories.Count)
        {
            m_virtualCategories[m_activeCategory].ChangeMaterialTintAccordingToHighlight();
        }
        
        // ShowOnUi runs while m_activeCategory still holds the old index, so the tool tints are
        // compared against the previous category. The button then turns yellow and the new index
        // is committed.
        nextCategory.ShowOnUi();
        
        nextCategory.ChangeMaterialTintTo(VirtualCategory.s_ActivatedCategoryColor);
        m_activeCategory = index;
    }
    
    public void ForceActivateCategoryFromIndex(int index)
    {

        // Unlike ActivateCategoryFromIndex, there is no already-active check, so ForceActivate
        // runs even for the current category.
        if (index < 0 || index >= m_virtualCategories.Count)
        {
            Debug.LogErrorFormat("Index Out of Bounds");
            return;
        }

        m_virtualCategories[index].ForceActivate();
    }

    public VirtualCategory GetActiveCategory()
    {
        // -1 or a stale index returns null without logging, unlike GetCategoryFromIndex.
        if (m_activeCategory < 0 || m_activeCategory >= m_virtualCategories.Count)
        {
            return null;
        }
        
        return m_virtualCategories[m_activeCategory];
    }

    public VirtualCategory GetCategoryFromIndex(int index)
    {
        if (index < 0 || index >= m_virtualCategories.Count)
        {
            Debug.LogErrorFormat("Index Out of Bounds");
            return null;
        }
        
        return m_virtualCategories[index];
    }

    /// <summary>
    /// Gets called when palette state is changed
    /// </summary>
    public void ResetCategoriesAndToolHolders()
    {
        foreach (var category in m_virtualCategories)
        {
            category.Reinitialize();
        }

        // Categories are reset first, then tool buttons. GetComponentsInChildren without arguments
        // returns only active ones.
        var toolHolders = GetComponentsInChildren<VirtualToolButton>();
        foreach (var toolhandler in toolHolders)
        {
            toolhandler.Reinitialize();
        }
    }

    public void ChangePaletteButtonTo(bool exists)
    {
        if (!m_paletteButtonText)
        {
            return;
        }
            
        // Green while a palette exists, white otherwise.
        m_paletteButtonText.color = exists ? Color.green : Color.white;
    }

    private void OnPaletteDestruction()
    {
        // This is a no-op if category 0 is already active; the resets below still run.
        ActivateCategoryFromIndex(0);

        ResetCategoriesAndToolHolders();
        
        ChangePaletteButtonTo(false);

    }

    private void OnPaletteCreation()
    {
        ChangePaletteButtonTo(true);
        
        // Both indices are forced to 0 afterwards, even if the activation returned early.
        ActivateCategoryFromIndex(0);

        m_shownCategory = 0;
        m_activeCategory = 0;
    }

    void Start()
    {

        
        // The events are static, so the unsubscriptions in OnDestroy are needed or they would keep
        // calling a destroyed component.
        Palette.onPaletteInstantiation += OnPaletteCreation;
        Palette.onPaletteDestruction += OnPaletteDestruction;
        Palette.onCategoryChanged += ActivateVirtualCategoryOnly;

        // Sets up the UI with category 0 shown and yellow, without touching any palette.
        var category = GetCategoryFromIndex(0);
        if (!category)
        {
            Debug.LogError("VirtualPaletteBehaviour :: Error OnStart :: No virtual category with index 0 on object "
                           + gameObject.name);
        }
        else

        {
            category.ShowOnUi();
        
            category.ChangeMaterialTintTo(VirtualCategory.s_ActivatedCategoryColor);
        }

        // At this point ShowOnUi above saw m_activeCategory as -1, so every tool was given the
        // standard tint.
        m_shownCategory = 0;
        
        m_activeCategory = 0;
    }

    void OnDestroy()
    {
        Palette.onPaletteInstantiation -= OnPaletteCreation;
        Palette.onPaletteDestruction -= OnPaletteDestruction;
        Palette.onCategoryChanged -= ActivateVirtualCategoryOnly;
    }
    
    
    private struct CategoryTools
    {
        public int CategoryIndex;

        public List<(GameObject, FileInfo)> Tools;

        public CategoryTools(int index)
        {
            CategoryIndex = index;
            Tools = new List<(GameObject, FileInfo)>();

        }
    }
}
