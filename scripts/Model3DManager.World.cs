using System.Collections.Generic;
using System.Linq;
using Script._3DModelDisplay.VsImportItem;
using Script.BrowsingWheel;
using Script.General.Managers;
using UnityEngine;

/// <summary>
/// The part of Model3DManager that shows models in the world: items shown under the holder of their
/// kind, and which world (visible, hidden) the holders show.
/// </summary>
public partial class Model3DManager
{
    /// <summary> The RF elementary systems, as browsing groups for the wheels. </summary>
    public List<SimpleBrowsingGroup> m_RFElementarySystemTree { get; } = new List<SimpleBrowsingGroup>();

    /// <summary> Shows each item under the holder of its kind. </summary>
    public void DisplayImportItems(List<VsImportItem> items)
    {
        foreach (VsImportItem item in items.ToList())
        {
            GlobalManager.Instance.DisplayManager.DisplayAsync(
                new VSDisplayContext(item, VSDisplayContext.DisplayType.MainWorldDisplay, HolderFor(item.ItemDataType)));
        }
    }

    private GameObject HolderFor(VsImportItem.VSItemDataType dataType)
    {
        switch (dataType)
        {
            case VsImportItem.VSItemDataType.Project: return VisibleWorldProjectModelsMainGo;
            case VsImportItem.VSItemDataType.LevelDesign:
            case VsImportItem.VSItemDataType.LevelDesignAssetBundle: return LevelDesignImportedModelsMainGo;
            case VsImportItem.VSItemDataType.Formation: return VisibleWorldFormationModelsMainGo;
            default: return VisibleWorldImportedModelsMainGo;
        }
    }

    /// <summary> Shows the visible world's models, the hidden world's, or both. </summary>
    public void ChangeVisibilityTo(UserManager.Visibility visibility)
    {
        bool visibleWorld = visibility != UserManager.Visibility.HiddenOnly;
        bool hiddenWorld = visibility == UserManager.Visibility.HiddenOnly || visibility == UserManager.Visibility.Both;
        foreach (GameObject holder in new[] { VisibleWorldProjectModelsMainGo, VisibleWorldImportedModelsMainGo, VisibleWorldFormationModelsMainGo })
            if (holder) holder.SetActive(visibleWorld);
        foreach (GameObject holder in new[] { HiddenWorldProjectModelsMainGo, HiddenWorldImportedModelsMainGo, HiddenWorldFormationModelsMainGo })
            if (holder) holder.SetActive(hiddenWorld);
    }
}
