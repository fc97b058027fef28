using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Classe permettant d'afficher ou d'enlever l'affichage des annotations 3D pour éviter le overflow
/// </summary>
public class HideSpriteOutsideRect : MonoBehaviour
{
    #region Properties

    /// <summary>
    /// Liste du/des RectTransforms associés au sprites 3D
    /// </summary>
    public List<RectTransform> m_annotationRectTransform = new List<RectTransform>();

    #endregion

    #region Serialization

    /// <summary>
    /// RectTransform du panel d'affichage
    /// </summary>
    [SerializeField]
    private RectTransform m_viewportRectTransform;

    /// <summary>
    /// Transform du content
    /// </summary>
    [SerializeField]
    private Transform m_contentTransform;

    /// <summary>
    /// Component de GridLayout pour récupérer la taille du/des contenus
    /// </summary>
    [SerializeField]
    private GridLayoutGroup m_gridLayout;

    #endregion


    /// <summary>
    /// Méthode permettant de déterminer si le/les sprites doivent être affichés, appelée à chaque mouvement de la scrollbar
    /// </summary>
    public void OnScrollbarMoved()
    {
        // The children are treated as rows of three, matching the three-column grid stepped by i
        // += 3.
        var contentSize = m_contentTransform.childCount;
        var annotSize = m_gridLayout.cellSize.y; //Bug qui empêche de mettre le cellsize à 0 en openxr, donc il est systématiquement décalé de 5 pixels vers le bas
        var posY = GetComponent<RectTransform>().anchoredPosition.y;
        var halfHeight = GetComponent<RectTransform>().rect.height / 2;
        // With no viewport the height is 0 and the loop below skips all work.
        var panelSize = m_viewportRectTransform ? m_viewportRectTransform.rect.height : 0f;
        
        for (var i = 0; i < contentSize; i += 3)
        {
            //Determiner la position Y a respecter dépendant de la ligne de l'annotation dans le content
            int line = i / 3; 
            
            //Si le viewportRectTransform est vide, ce component sera sur un prefab TrainingModule
            if (m_viewportRectTransform)
            {
                // m_annotationRectTransform must list entries in the same order and count as the
                // content children.
                var annotRect = m_annotationRectTransform[i];
                if (!annotRect) continue;
                // A row is hidden when its offset is above minus half a cell or below the viewport
                // bottom minus 5. Example: cell 50, posY 0, half height 100, row 1: 100 - 100 = 0
                // > -25, so hidden.
                if (posY + halfHeight + (line * -annotSize - annotSize) > -annotSize / 2
                    || posY + halfHeight + (line * -annotSize - annotSize) < -panelSize - 5)
                {
                    annotRect.GetComponent<SpriteRenderer>().enabled = false;
                    // The last row may hold fewer than three items, hence the bounds checks.
                    if (i + 1 < contentSize) {
                        m_annotationRectTransform[i + 1].GetComponent<SpriteRenderer>().enabled = false;
                        if (i + 2 < contentSize)
                        {
                            m_annotationRectTransform[i + 2].GetComponent<SpriteRenderer>().enabled = false;
                        }
                    }
                }
                else
                {
                    annotRect.GetComponent<SpriteRenderer>().enabled = true;
                    if (i + 1 < contentSize)
                    {
                        m_annotationRectTransform[i + 1].GetComponent<SpriteRenderer>().enabled = true;
                        if (i + 2 < contentSize)
                        {
                            m_annotationRectTransform[i + 2].GetComponent<SpriteRenderer>().enabled = true;
                        }
                    }
                }
            }
        }
    }
}
