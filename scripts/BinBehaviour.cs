/*
 * Decides, per trash type of a selectable, whether this bin destroys it and which color marks it,
 * and cancels pending destruction of everything inside when the bin is disabled. Unset colors fall
 * back to a shared default at start.
 */
using Script.Interaction.SelectionSystem;
using System.Collections.Generic;
using UnityEngine;
using System;
using Sirenix.OdinInspector;

[Serializable]
public class BinBehaviour : SerializedMonoBehaviour
{
    [SerializeField] private Color m_standardDestructionColor = new Color(0.7f, 0.15f, 0.15f, 0.7f);

    /// <summary>
    /// Types missing from this table or mapped to false are never accepted by canDelete.
    /// </summary>
    [SerializeField] private Dictionary<DefaultSelectionnable.TrashableType, bool> mustBin = new Dictionary<DefaultSelectionnable.TrashableType, bool>()
    {
        {DefaultSelectionnable.TrashableType.Default, false},
        {DefaultSelectionnable.TrashableType.Annotation, false},
        {DefaultSelectionnable.TrashableType.Tool, false}
    };
    [SerializeField] private Dictionary<DefaultSelectionnable.TrashableType, Color> destructionColor = new Dictionary<DefaultSelectionnable.TrashableType, Color>()
    {
        {DefaultSelectionnable.TrashableType.Default, new Color() },
        {DefaultSelectionnable.TrashableType.Annotation, new Color() },
        {DefaultSelectionnable.TrashableType.Tool, new Color() }
    };
    //Selectionnables inside the bin.
    public List<DefaultSelectionnable> objectsInside;

    void Start()
    {
        // A color left unset in the inspector compares equal to transparent black, so it is
        // replaced by the standard color, for example Tool (0,0,0,0) becomes (0.7, 0.15, 0.15,
        // 0.7).
        Color col = new Color(0, 0, 0, 0);

        if (destructionColor[DefaultSelectionnable.TrashableType.Default] == col)
        {
            destructionColor[DefaultSelectionnable.TrashableType.Default] = m_standardDestructionColor;
        }

        if (destructionColor[DefaultSelectionnable.TrashableType.Annotation] == col)
        {
            destructionColor[DefaultSelectionnable.TrashableType.Annotation] = m_standardDestructionColor;
        }

        if (destructionColor[DefaultSelectionnable.TrashableType.Tool] == col)
        {
            destructionColor[DefaultSelectionnable.TrashableType.Tool] = m_standardDestructionColor;
        }
    }

    void Update()
    {
    }

    public bool canDelete(DefaultSelectionnable ds)
    {
        return mustBin.ContainsKey(ds.m_trashType) && mustBin[ds.m_trashType];
    }

    public Color myDestructionColor(DefaultSelectionnable ds)
    {
        // Unlike canDelete this indexes directly, so a trash type absent from the table throws
        // KeyNotFoundException.
        return destructionColor[ds.m_trashType];
    }


    private void OnDisable()
    {
        //When the bin is closed or destroyed, there are no more destructable objects left.
        for (int i = objectsInside.Count - 1; i >= 0; i--)
        {
            // Iterating from the end keeps the remaining indices valid if a cancelled object
            // leaves the list during the call.
            objectsInside[i].CancelBinDestroy(this);
        }
    }
}
