/*
 * Exposes a formation unit's state as three [SerializableEvent] properties for network sync, and
 * keeps a static list of the live instances. Each getter reads local state: the uuid of the alea
 * item being processed, the current step name, and the current action as a byte. Each setter
 * applies a received value. The A_AleaItem setter only stores the item it looks up. The C_Action
 * setter then passes that item to ProcessSerializableAction and clears it, so a received alea item
 * is used only if C_Action is set after it. Reading C_Action also raises or clears a flag, and
 * while the flag is raised Update polls CheckForMultiLoading.
 */
using System.Collections.Generic;
using Script.Formation.Data;
using Script.Formation.Data.Aleas;
using Script.Network.Photon;
using UnityEngine;
using WebSocketSharp;

namespace Script.Serialization.Objects {
  public class FormationUnitNetworkedBehaviour : MonoBehaviour { 
    /// <summary>
    /// This list is static, so it is shared by every instance. Start adds to it and OnDestroy
    /// removes from it.
    /// </summary>
    public static List<FormationUnitNetworkedBehaviour> ListOfNetworkedFormations = new ();
    
    [SerializeField] private FormationUnitSerializableObjectBehaviour m_formationUnitSerializable;
    private FormationUnit m_formationUnit;

    private bool m_needToCheckForLoading = false;

    /// <summary>
    /// Holds the alea item between the A_AleaItem setter and the next C_Action setter.
    /// </summary>
    private IRvAleaItem m_tempReceivedIrvAleaItem;

    [SerializableEvent]
    public string A_AleaItem {
      get {
        // When no alea item is being processed the getter returns an empty string, which the
        // setter ignores.
        string value = m_formationUnit.CurrentAleaItemProcessed != null ? m_formationUnit.CurrentAleaItemProcessed.Uuid : "";
        Debug.Log($"[Formation][Network] Get : Alea : value = {value}");
        return value;
      }
      set {
        Debug.Log($"[Formation][Network] Set : Alea : value = {value}");
        if (value.IsNullOrEmpty())
          return;
        // An unknown uuid leaves this field null, so the next action is processed with no alea
        // item.
        m_tempReceivedIrvAleaItem = m_formationUnitSerializable.GetFormationUnit().GetAleaItemWithUuid(value);
        if (m_tempReceivedIrvAleaItem == null) {
          Debug.Log($"[Formation][Network] Set : Alea : Couldn't find alea item with uuid : {value}");
        }
      }
    }

    [SerializableEvent]
    public string B_StepReference {
      get {
        if (m_formationUnit.GetCurrentStep()==null)
          return "";

        return m_formationUnit.GetCurrentStep().GetName();
      }
      set {
        // An empty name clears the current episode. For a non-empty name with no matching step,
        // Find returns null, so SetCurrentEpisode(null, false) is called.
        if (value != "") {
          FormationStep refStep = m_formationUnit.m_steps.Find(x => x.GetName() == value);
          m_formationUnit.SetCurrentEpisode(refStep, false);
        }
        else {
          m_formationUnit.SetCurrentEpisode(null, true);
        }
      }
    }

    [SerializableEvent]
    public byte C_Action {
      get {
        FormationData.FormationSerializableAction action = m_formationUnit.CurrentSerializableAction;

        // The enum is sent as its byte value, and the setter casts it back the same way.
        byte value = (byte)action;
        
        // The getter has side effects. Open starts load polling, and None, Close, Play and Stop
        // stop it; all five clean the dictionary. Hazard actions leave both untouched, and any
        // other value throws.
        switch (action) {
          case FormationData.FormationSerializableAction.Open:
            m_needToCheckForLoading = true;
            m_formationUnitSerializable.CleanDictionary();
            break;
          case FormationData.FormationSerializableAction.None:
          case FormationData.FormationSerializableAction.Close:
          case FormationData.FormationSerializableAction.Play:
          case FormationData.FormationSerializableAction.Stop:
            m_needToCheckForLoading = false;
            m_formationUnitSerializable.CleanDictionary();
            break;
          case FormationData.FormationSerializableAction.HazardActivation:
          case FormationData.FormationSerializableAction.HazardDeactivation:
          case FormationData.FormationSerializableAction.HazardReset:
            break;
          default:
            throw new System.ArgumentOutOfRangeException();
        }

        return value;
      }
      set {
        // The pending alea item is consumed once and then cleared, so it cannot apply to a later
        // action.
        m_formationUnit.ProcessSerializableAction((FormationData.FormationSerializableAction)value, m_tempReceivedIrvAleaItem);
        m_tempReceivedIrvAleaItem = null;
      }
    }

    // Start is called before the first frame update
    void Start() {
      ListOfNetworkedFormations.Add(this);
      // m_formationUnit is assigned here, and all three properties read it.
      m_formationUnit = m_formationUnitSerializable.GetFormationUnit();
    }

    // Update is called once per frame
    void Update() {
      if (m_needToCheckForLoading) {
        // The flag stays true for as long as CheckForMultiLoading returns true.
        m_needToCheckForLoading = m_formationUnitSerializable.CheckForMultiLoading();
      }
    }

    private void OnDestroy() {
      if (ListOfNetworkedFormations.Contains(this))
        ListOfNetworkedFormations.Remove(this);
    }

    public string GetUuid() {
      // Identifies this formation by the uuid of its unit's internal resource file.
      return m_formationUnit.InternalResourceFile.GetUuid();
    }
  }
}
