using System;
using System.Collections.Generic;
using System.IO;
using Photon.Pun;
using static Script.Interaction.UI.Tooltip3D;
using Script._3DModelDisplay.VsImportItem;
using UnityEngine;

namespace Script.Serialization.Objects
{
  /// <summary>
  /// Receives serialized model state and applies it to a VsImportItem, either directly or by
  /// interpolating while a continuous move is in progress.
  /// </summary>
  public class Model3dNetworkedBehaviour : MonoBehaviour
  {

    /// <summary>
    /// Registry of live instances; entries are added in Start and removed in OnDestroy.
    /// </summary>
    public static List<Model3dNetworkedBehaviour> ListOfNetworkedModels = new List<Model3dNetworkedBehaviour>();

    private VsImportItem m_vsImportItem;

    public VsImportItem ImportItem => m_vsImportItem;

    private List<Model3dSerializableObjectBehaviour> m_instantiatedObjects;

    private double m_startTime = 0;
    private double m_deltaTime = 0;

    private double m_processedDeltaTime = 0;

    private VsImportItem.VsItemState m_previousItemState;
    private VsImportItem.SavedState m_previousSavedState;

    private bool m_isContinuous;

    private string m_targetReference = "";

    private ModelOperation m_modelOperation = ModelOperation.StandardOperation;

    public enum ModelOperation
    {
      // No operations done on the model, apply the transmitted value
      StandardOperation,

      // Used when an undo operation is done, apply the inverse of the undone operation then the transmitted value
      Undo,

      // Reset model to its state when opened in WE
      ResetToOpenState,

      // Reset the model to its state when the session last registered a modification (likely when the session and/or the VS was closed)
      ResetToBuildState
    }

    private SpecificOperation m_specificOperation = SpecificOperation.None;
    public SpecificOperation LastSpecificOperation => m_specificOperation;

    private VsImportItem.VsItemState m_latestItemState;
    private VsImportItem.SavedState m_latestSavedState;

    // Called when the value of that property is serialized
    [SerializableEvent]
    public byte IsContinuous
    {
      // Encoded as a byte for serialization: 1 means continuous, any other value means not.
      get => m_isContinuous ? (byte)1 : (byte)0;
      set
      {
        // The interval between two consecutive "continuous" updates becomes the interpolation
        // duration; e.g. updates at 5.0s and 5.2s give a 0.2s blend in Update.
        if (value == 1)
        {
          var currentTime = Time.realtimeSinceStartupAsDouble;
          if (m_isContinuous)
          {
            m_deltaTime = currentTime - m_startTime;
          }
          else
          {
            // The first update of a continuous run has no previous one, so no interpolation runs
            // until the second arrives.
            m_deltaTime = 0;
          }

          m_startTime = currentTime;
          m_processedDeltaTime = 0;
          m_isContinuous = true;
        }
        else
        {
          m_isContinuous = false;
          m_startTime = 0;
          m_deltaTime = 0;
          m_processedDeltaTime = 0;
        }
      }
    }

    // Called when the value of the property is serialized
    [SerializableEvent]
    public string CurrentReference
    {
      get => m_targetReference;
      set => m_targetReference = value;
    }

    // Called when the value of that property is serialized
    [SerializableEvent]
    public byte CurrentModelOperation
    {
      get => (byte)m_modelOperation;
      set => m_modelOperation = (ModelOperation)value;
    }

    [SerializableEvent]
    public byte CurrentSpecificOperation
    {
      get => (byte)m_specificOperation;
      set => m_specificOperation = (SpecificOperation)value;
    }

    // Called when the value of that property is serialized
    [SerializableEvent]
    public VsImportItem.VsItemState LatestItemState
    {
      get
      {
        // Item state and saved state are mutually exclusive payloads: only the one matching the
        // current specific operation is sent, the other is default.
        if (m_specificOperation == SpecificOperation.SavedStates)
        {
          return default(VsImportItem.VsItemState);
        }
        
        else
        {
          return m_latestItemState;
        }
      }
      set
      {
        if (m_specificOperation != SpecificOperation.SavedStates)
        {
          // The previous state is kept so that undo can invert it and Update can interpolate from
          // it.
          m_previousItemState = m_latestItemState;

          m_latestItemState = value;
          // The received state is tagged with the reference sent separately; CurrentReference must
          // therefore be applied before this property.
          m_latestItemState.Reference = m_targetReference;

          // if is continuous is true, the model will move gradually, therefore no need to apply the transmitted value directly.
          if (!m_isContinuous)
          {
            m_vsImportItem.ApplyReceivedOperation(m_previousItemState, m_latestItemState, false, m_modelOperation);

            // Save data
            m_vsImportItem.SaveUpdatedImportItem(true);
            var resFile = m_vsImportItem.GetResFile();
            var fileInfo = new FileInfo(Path.Combine(resFile.GetDirectory().FullName, "resources_instances.msz"));
            // The resource file's instance timestamp is aligned with the file just saved.
            resFile.SetDateTimeInstance(fileInfo.LastWriteTimeUtc);
          }
        }
      }
    }

    // Called when the value of that property is serialized
    [SerializableEvent]
    public VsImportItem.SavedState LatestSavedState
    {
      get
      {
        if (m_specificOperation != SpecificOperation.SavedStates)
        {
          return default(VsImportItem.SavedState);
        }

        else
        {
          return m_latestSavedState;
        }
      }

      set
      {
        if (m_specificOperation == SpecificOperation.SavedStates)
        {
          m_previousSavedState = m_latestSavedState;

          m_latestSavedState = value;

          if (!m_isContinuous)
          {
            // Saved states are applied outright; they are never interpolated in Update.
            m_vsImportItem.ApplyNetworkedSavedState(m_targetReference, m_latestSavedState, m_modelOperation);

            // Save data
            m_vsImportItem.SaveUpdatedImportItem(true);
            var resFile = m_vsImportItem.GetResFile();
            var fileInfo = new FileInfo(Path.Combine(resFile.GetDirectory().FullName, "resources_instances.msz"));
            resFile.SetDateTimeInstance(fileInfo.LastWriteTimeUtc);
          }
        }
      }
    }

    private void Start()
    {
      ListOfNetworkedModels.Add(this);
    }

    private void Update()
    {
      if (!PhotonNetwork.InRoom)
        return;

      // The owner of the PhotonView produced the movement, so it must not interpolate its own
      // changes.
      if (!m_isContinuous || m_vsImportItem.GetModel3DSerializable().IsPhotonViewMine())
        return;

      if (m_deltaTime > 0)
      {
        // Fraction of the expected interval elapsed; it is not clamped, so it exceeds 1 if the
        // next update arrives late.
        var percentCompleted = (float)(m_processedDeltaTime / m_deltaTime);

        var nextValue = VsImportItem.VsItemState.InterpolateBetween(m_previousItemState, m_latestItemState, percentCompleted);

        m_vsImportItem.ApplyReceivedOperation(m_previousItemState, nextValue, true, m_modelOperation);

        m_processedDeltaTime += Time.deltaTime;
      }
    }

    public void SetImportItem(VsImportItem item)
    {
      m_vsImportItem = item;
    }

    public VsImportItem GetImportItem()
    {
      return m_vsImportItem;
    }

    /// <summary>
    /// Sender-side setup before serialization; 1 means continuous, matching IsContinuous.
    /// </summary>
    public void SetContinuousAndState(int i, VsImportItem.VsItemState state)
    {
      m_isContinuous = i == 1;
      m_latestItemState = state;
      m_targetReference = m_latestItemState.Reference;
    }

    public void SetSavedState(VsImportItem.SavedState savedState, string reference)
    {
      m_targetReference = reference;
      m_isContinuous = false;
      m_latestSavedState = savedState;
    }

    public void SetNetworkedOperations(SpecificOperation specificOperation, ModelOperation modelOperation)
    {
      m_modelOperation = modelOperation;
      m_specificOperation = specificOperation;

      // We only need to store the last saved state in the undo / reset cases
      if (m_modelOperation != ModelOperation.StandardOperation)
      {
        if (m_specificOperation == SpecificOperation.SavedStates)
        {
          m_latestSavedState = default(VsImportItem.SavedState);
        }
      }
    }

    private void OnDestroy()
    {
      if (ListOfNetworkedModels.Contains(this))
      {
        ListOfNetworkedModels.Remove(this);
      }
    }
  }
}
