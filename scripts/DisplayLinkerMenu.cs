using Script.IHM;
using Script.General.Managers;
using TMPro;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Classe permettant d'afficher un menu de visibilité des nuages de points, des modèles 3D et des panos
/// </summary>
public class DisplayLinkerMenu : MonoBehaviour
{
    #region Sérialisation

    /// <summary>
    /// Custom bottuon référence qui représente le button de la visibilité des nuages de points
    /// </summary>
    [SerializeField]
    private CustomButtonBoolean m_pointCloudButtonBoolean;

    /// <summary>
    /// Custom button référence qui représente le button de la visibiliter des modèls en 3d
    /// </summary>
    [SerializeField]
    private CustomButtonBoolean m_modelsButtonBoolean;

    /// <summary>
    /// Custom button référence qui représente le button de la visibilité des images panoramiques
    /// </summary>
    [SerializeField]
    private CustomButtonBoolean m_panoButtonBoolean;

    #endregion

    /// <summary>
    /// Référence du display manager du GlobalManager
    /// </summary>
    private DisplayManager m_displayManager;

    #region Start/Destroy

    /// <summary>
    /// S'abonne à la méthode de DisplayManager et ajoute l'appel de méthode aux boutons d'activation et de désactivation
    /// </summary>
    private void Start()
    {
        // The display manager is fetched in Start, so GlobalManager.Instance must already exist by
        // then; OnDestroy assumes this field is set.
        m_displayManager = GlobalManager.Instance.DisplayManager;

        // Subscribing keeps each toggle in step when visibility is changed from elsewhere, not
        // only from these buttons.
        m_displayManager.OnPanoVisibilityChanged.AddListener(SetStationVisibility);
        m_displayManager.OnModelsVisibilityChanged.AddListener(SetModelVisibility);
        m_displayManager.OnPointCloudChanged.AddListener(SetPointCloudVisibility);

        //Appel la fonction relatives au boutons d'activation et de désactivation
        m_pointCloudButtonBoolean?.ReferencedButton.onClick.AddListener(ChangePointCloudVisibility);
        // The null-conditional skips wiring for any button left unassigned in the inspector; the
        // handlers check the same fields again.
        m_modelsButtonBoolean?.ReferencedButton.onClick.AddListener(ChangeModelsVisibility);
        m_panoButtonBoolean?.ReferencedButton.onClick.AddListener(ChangePanoVisibility);

        //Innitialise l'activation des boutons
        InitializeUis();
    }

    /// <summary>
    /// Supprime les abonnements aux événements du DisplayManager et aux boutons
    /// </summary>
    private void OnDestroy()
    {
        // Listeners are removed so the manager's events do not keep calling into a destroyed menu.
        m_displayManager.OnPanoVisibilityChanged.RemoveListener(SetStationVisibility);
        m_displayManager.OnModelsVisibilityChanged.RemoveListener(SetModelVisibility);
        m_displayManager.OnPointCloudChanged.RemoveListener(SetPointCloudVisibility);


        m_pointCloudButtonBoolean?.ReferencedButton.onClick.RemoveListener(ChangePointCloudVisibility);
        m_modelsButtonBoolean?.ReferencedButton.onClick.RemoveListener(ChangeModelsVisibility);
        m_panoButtonBoolean?.ReferencedButton.onClick.RemoveListener(ChangePanoVisibility);
    }

    /// <summary>
    /// Initialise UI pour afficher les Custombutton 
    /// </summary>
    private void InitializeUis()
    {
        // Pulls the current state once, since the change events only fire on later changes.
        SetPointCloudVisibility();
        SetModelVisibility();
        SetStationVisibility();
    }

    #endregion

    #region Events

    /// <summary>
    /// Active ou désactive les nuages de points 
    /// </summary>
    public void ChangePointCloudVisibility()
    {
        if (!m_pointCloudButtonBoolean)
        {
            return;
        }

        // The button state is read after the click, so the manager receives the value the toggle
        // now shows.
        m_displayManager.SetPointCloudVisibility(m_pointCloudButtonBoolean.State);
    }

    /// <summary>
    /// Active ou désactive les modèles 3D
    /// </summary>
    public void ChangeModelsVisibility()
    {
        if (!m_modelsButtonBoolean)
        {
            return;
        }

        // Models map to Set3dVisibility on the manager.
        m_displayManager.Set3dVisibility(m_modelsButtonBoolean.State);
    }

    /// <summary>
    /// Active ou désactive les panos
    /// </summary>
    public void ChangePanoVisibility()
    {
        if (!m_panoButtonBoolean)
        {
            return;
        }

        // Panoramas map to SetUhdVisibility, while the read-back uses PanoramicVisibility.
        m_displayManager.SetUhdVisibility(m_panoButtonBoolean.State);
    }

    #endregion
    
    #region Methods

    /// <summary>
    /// Affiche la visibilité du nuage de points sur le Custombutton
    /// </summary>
    private void SetPointCloudVisibility()
    {
        if (m_pointCloudButtonBoolean)
        {
            // Only updates the button display; it does not call back into the manager.
            m_pointCloudButtonBoolean.SetState(m_displayManager.PointCloudVisibility);
        }
    }

    /// <summary>
    /// Affiche la visibilité des modèles 3D sur le Custombutton
    /// </summary>
    private void SetModelVisibility()
    {
        if (m_modelsButtonBoolean)
        {
            m_modelsButtonBoolean.SetState(m_displayManager.ModelsVisibility);
        }
    }

    /// <summary>
    /// Affiche la visibilité des panos sur le Custombutton
    /// </summary>
    private void SetStationVisibility()
    {
        if (m_panoButtonBoolean)
        {
            m_panoButtonBoolean.SetState(m_displayManager.PanoramicVisibility);
        }
    }

    #endregion
}
