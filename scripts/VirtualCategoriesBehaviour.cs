/*
 * Holds the category buttons and a palette reference, and on Start enumerates the PNG files
 * directly inside the palette's Path folder.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using VS.Interaction;

public class VirtualCategoriesBehaviour : MonoBehaviour
{

    [SerializeField] List<UIAssistanceButton> categoryButton = new List<UIAssistanceButton>();
    [SerializeField] private VirtualPaletteBehaviour m_virtualPalette;
    
    // Start is called before the first frame update
    void Start()
    {
        // Throws if Path does not exist. The *.png pattern does not search subfolders.
        var dirInfo = new DirectoryInfo(m_virtualPalette.Path);
        foreach (var file in dirInfo.EnumerateFiles("*.png"))
        {
            
        }
    }
}
