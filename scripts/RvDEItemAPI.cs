/*
 * Base for items backing API scene objects such as cameras, sensors and audio sources. It holds
 * the identity fields that subclasses serialize, the resources file they resolve paths against,
 * formation membership and display-context handling. It also carries the events raised on name,
 * visibility and end-of-creation changes.
 */
using System;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.Formation.Data;
using Script.Interfaces;
using Script.ViSuAPI;
using Script.GalmeNoAPI;
using UnityEngine;
using UnityEngine.Events;

public abstract class RvDEItemAPI : RvDEItem, IModelDataBaseSaveable, IItemVignettable
{
	public const int CLASS_ID = 2005;
	
	private const string CURRENT_VERSION = "1.0";
	private const string TYPE_IDENTIFIER = "ItemAPI";
	
	protected VsResourcesFile m_resourcesFile;

	protected long m_apiOriginalId;
	protected string m_uuid;
	protected byte m_appState;

	//Events
	public UnityAction OnNameChanged;
	public event Action OnVisibilityChange;
	public Action OnEndFullyCreating;

	//Formation attributes
	protected VsImportItem.VSItemDataType m_itemDataType;
	private FormationData m_formationData;
	protected VSDisplayContext m_mainDisplayContext;

	#region IItemVignettable functions

	/// <summary>
	/// Example: id 42 and name Door give "42 : Door".
	/// </summary>
	public string GetVignetteName()
	{
		return GetApiId().ToString() + " : " + Name;
	}

	#endregion
	
	public long GetApiId()
	{
		return m_apiOriginalId;
	}
	
	public void SetApiId(long newId)
	{
		m_apiOriginalId = newId;
	}

	/// <summary>
	/// Defaults to true. Subclass clones set it false to register as new objects, and their
	/// FillGameObjectFor restores it after the first registration.
	/// </summary>
	protected bool m_keepSourceApiId = true;
	
	public RvDEItemAPI()
	{
		
	}
	
	public override int getClassId()
	{
		return CLASS_ID;
	}
	
	public override string type()
	{
		return TYPE_IDENTIFIER;
	}

	public virtual APIObjectType GetApiObjectType()
	{
		return APIObjectType.None;
	}

	#region Get/Set

	public VsImportItem.VSItemDataType ItemDataType
	{
		get
		{ 
			return m_itemDataType;
		}
		set
		{
			m_itemDataType = value;
		}
	}
	
	public void CreateNewUuid()
	{
		m_uuid = Guid.NewGuid().ToString();
	}

	public string GetUuid()
	{
		return m_uuid;
	}

	public void SetUuid(string uuid)
	{
		m_uuid = uuid;
	}

	/// <summary>
	/// Reads and writes only while the data type is Formation: otherwise the getter returns null
	/// and the setter does nothing. GetCurrentFormationData and SetFormationData bypass this check.
	/// </summary>
	public FormationData FormationData
	{
		get
		{
			if (m_itemDataType != VsImportItem.VSItemDataType.Formation)
			{
				return null;
			}
			
			return m_formationData;
		}
		set
		{
			if (m_itemDataType != VsImportItem.VSItemDataType.Formation)
			{
				return;
			}

			m_formationData = value;
		}
	}

	public FormationData GetCurrentFormationData()
	{
		return m_formationData;
	}

	public void SetFormationData(FormationData data)
	{
		m_formationData = data;
	}

	public virtual void SetResFile(VsResourcesFile res)
	{
		m_resourcesFile = res;
	}

	public VsResourcesFile GetResFile()
	{
		return m_resourcesFile;
	}

	public void SetMainDisplayContextFormation(VSDisplayContext displayContext)
	{
		m_mainDisplayContext = displayContext;
	}

	/// <summary>
	/// Cancels the context, then destroys it, then drops the reference, so a second call does
	/// nothing.
	/// </summary>
	public void CancelDisplay()
	{
		m_mainDisplayContext?.Cancel();
		m_mainDisplayContext?.Destroy();
		m_mainDisplayContext = null;
	}

	public virtual GameObject GetGameObject()
	{
		return null;
	}
	
	public Script.General.AppState.PossibleStates GetAppState()
	{
		return (Script.General.AppState.PossibleStates)m_appState;
	}
	
	public void SetNameAndUpdateVignettes(string name)
	{
		
		if (Name == name)
		{
			//Check if the name has really changed because its too heavy of a process
			return;
		}
		
		Name = name;
		OnNameChanged?.Invoke();

		// Only formation units are told about the rename.
		if (FormationData is Script.Formation.Data.FormationUnit)
		{
			FormationData.ChangedFormationItemName(this);
		}
	}
	
	
	/// <summary>
	/// Relies on the subclass's GetGameObject; the change event fires after the active state is
	/// set.
	/// </summary>
	public bool Visible
	{
		get
		{
			return GetGameObject().activeInHierarchy;
		}
		set
		{
			GetGameObject().SetActive(value);

			OnVisibilityChange?.Invoke();
		}
	}

	#endregion
}
