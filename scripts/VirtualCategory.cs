using System.Collections.Generic;
using Script.General.Managers;
using CYLARIA.Interaction;
using UnityEngine;
using Script.Interaction.Tools;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VS.Interaction;

/// <summary>
/// Script partagé entre toutes les catégories permettant de les lier à une catégories existante, et d'actualiser les images des outils
/// </summary>
public class VirtualCategory : UIAssistanceButton
{
    
    /// <summary>
    /// Tint that marks the active category button; other code compares against yellow directly.
    /// </summary>
    public static readonly Color s_ActivatedCategoryColor = Color.yellow;

    /// <summary>
    /// Images que contient actuellement la catégorie virtuelle. Se remplit au cours du temps.
    /// </summary>
    [SerializeField] public List<Sprite> Sprites = new List<Sprite>(5);

    [SerializeField] private List<Image> m_images;
    [SerializeField] private List<GameObject> m_tools;
    
    /// <summary>
    /// Index of the category in the categories from the palette
    /// </summary>
    public int m_index;
    

    /// <summary>
    /// Left release refreshes the tool images before the base class handles the menu.
    /// </summary>
    public override void OnPointerUp(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            ChangeToolsSpritesAccordingToCategory();
        }
        
        base.OnPointerUp(eventData);
    }

    public void ShowOnUi()
    {
        ChangeToolsSpritesAccordingToCategory();
    }

    /// <summary>
    /// Change les images des tools affichés dans le UI pour qu'ils correspondent à ceux de la catagories
    /// </summary>
    private void ChangeToolsSpritesAccordingToCategory(bool resetImage = false)
    {
        // Sprites must have at least as many entries as m_images, and m_tools as many as well, or
        // indexing throws.
        for (var i = 0; i < m_images.Count; i++)
        {
            var sprite = Sprites[i];
            if (sprite)
            {
                m_images[i].sprite = sprite;
                var tool = m_images[i].gameObject.GetComponent<VirtualToolButton>();
                if (tool)
                {
                    if (resetImage)
                    {
                        tool.ResetImage();
                    } else if (m_index != m_virtualPalette.m_activeCategory)
                    {
                        tool.ChangeMaterialTintToStandard();
                    } else if (tool.m_isHighlighted)
                    {
                        tool.ChangeMaterialTintAccordingToHighlight();
                    }
                    
                    // Tooltip name is taken from m_tools at the same index, which needs a
                    // ToolBehaviour there.
                    var name = m_tools[i].gameObject.GetComponent<ToolBehaviour>().DisplayableName;
                    tool.SetTooltipText(name);
                    
                    // Unlicensed tools are greyed after any other tint, so gray always wins for
                    // them.
                    if (!GlobalManager.Instance.LearningManager.ObjectHasLicensePermits(m_images[i].sprite.name))
                    {
                        tool.ChangeMaterialTintTo(Color.gray);
                    }
                }
                
                
            }
            else
            {
                // Empty slots clear their sprite and tooltip; Update then makes them transparent.
                m_images[i].sprite = null;
                var tool = m_images[i].gameObject.GetComponent<VirtualToolButton>();
                if (tool)
                {
                    tool.SetTooltipText("");
                }
            }
        }
        
        // Whichever category last refreshed the images becomes the shown one, active or not.
        m_virtualPalette.m_shownCategory = m_index;
    }
    
    /// <summary>
    /// Fonction appelée lors du click sur le bouton de la catégorie.<br/>
    /// Active la catégorie dans Palette, met les sprites à jour, met la couleur du bouton de la catégorie à jour.
    /// </summary>
    ///
    public void Activate()
    {
        // Skips work when already active; ForceActivate bypasses this check.
        if (m_index == m_virtualPalette.m_activeCategory)
        {
            return;
        }
        
        ForceActivate();
    }

    
    /// <summary>
    /// Fonction appelée lors du click sur le bouton de la catégorie.<br/>
    /// Active la catégorie dans Palette, met les sprites à jour, met la couleur du bouton de la catégorie à jour.
    /// </summary>
    public void ForceActivate()
    {
        
        //Destroy the contextual menu
        if (s_contextualMenu)
        {
            s_contextualMenu.Destroy();
        }
        
        var palette = GetPalette();

        //Vérification que la palette existe toujours
        if (!palette)
        {
            return;
        }

        var category = palette.GetCategoryByIndex(m_index);
        
        //Vérification que la catégorie n'est pas nulle
        if (!category)
        {
            Debug.LogErrorFormat("No Category found");
            return;
        }
        
        //Change categorie 
        palette.ChangeCategory(category);

        // The previous active category gets its own tint back before m_activeCategory moves to
        // this one.
        var virtualCategory = m_virtualPalette.GetActiveCategory();
        if(virtualCategory)
        {
            if(virtualCategory.m_isHighlighted)
                virtualCategory.ChangeMaterialTintToShown();
            else
                virtualCategory.ChangeMaterialTintToStandard();
        }

        //Désactive l'outline du dernier bouton de catégorie qui avait la couleur jaune (couleur de la catégorie activée)
        m_virtualPalette.m_activeCategory = m_index;
        
        ChangeMaterialTintTo(s_ActivatedCategoryColor);

        // Passing true clears highlight state of every tool button in this category.
        ChangeToolsSpritesAccordingToCategory(true);
    }
    
    public override void Show()
    {
        //Destroy the contextual menu
        if (s_contextualMenu)
        {
            s_contextualMenu.Destroy();
        }
        
        var palette = GetPalette();
        // Without a palette nothing can be highlighted, so the button state is reset.
        if (!palette)
        {
            ResetImage();
            return;
        }
        
        // The flag is toggled only after the world highlight succeeded, keeping UI and world in
        // step.
        if(!TrySetHighlightInWorld(palette)) return;

        m_isHighlighted = !m_isHighlighted;
        // An active category that stops being highlighted keeps its yellow active tint instead of
        // white.
        if (m_index == m_virtualPalette.m_activeCategory)
        {
            if (!m_isHighlighted)
            {
                ChangeMaterialTintTo(Color.yellow);
                return;
            }
        }
        base.Show();
    }

    /// <returns> Retourne vrai si la catégorie peut être affichée sur le monde. </returns>
    private bool TrySetHighlightInWorld(Palette palette)
    {
        var category = GetCategoryFromPalette(palette);
        if (!category)
        {
            return false;    
        }
        
        //Check if category has HandPosesOnHover script
        var handPosesOnHover = category.gameObject.GetComponent<HandPosesOnHover>();
        if (!handPosesOnHover)
        {
            return false;
        }
        
        //Highlight or Unhighlight the category
        if (m_isHighlighted)
        {
            handPosesOnHover.StopHighlighting();
            handPosesOnHover.RemoveSteamVrHighlight();
        }
        else
        {
            handPosesOnHover.StartHighlighting();
            handPosesOnHover.AddSteamVrHighlight();
        }

        return true;
    }

    private Category GetCategoryFromPalette(Palette palette)
    {
        if (!palette)
        {
            return null;
        }
        
        var category = palette.GetCategoryByIndex(m_index);

        //Vérification que la catégorie n'est pas nulle
        if (!category)
        {
            Debug.LogErrorFormat("No Category found");
            return null;
        }

        return category;
    }

    public override void Reinitialize()
    {
        base.Reinitialize();
        var isActivatedCategory = m_virtualPalette.m_activeCategory == m_index;
        // Categories that are neither highlighted nor active have nothing to restore.
        if (!m_isHighlighted && !isActivatedCategory)
        {
            return;
        }

        if (m_isHighlighted && !isActivatedCategory)
        {
            Show();
        } else if (!m_isHighlighted)
        {
            //Si !highlight -> On l'enlève du monde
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
        } else if (isActivatedCategory)
        {
            Show();
        }
        
    }

    public override void ResetImage()
    {
        // Only highlighted or active categories are reset; others keep their current state.
        if (!m_isHighlighted && m_virtualPalette.m_activeCategory != m_index)
        {
            return;
        }
        
        base.ResetImage();
    }
}
