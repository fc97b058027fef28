/*
 * Saves a signal button placed in the scene as a session item: its title, signal code, position,
 * rotation, API id, application state and uuid are kept in fields and written or read as a
 * versioned binary record. To rebuild the scene object, CreateGameObjectFor instantiates the
 * shared signal prefab, and FillGameObjectFor then binds that prefab's APISignal to this item,
 * restores its text and transform, and registers it with the API manager. Writing first copies the
 * current values from the live signal while it still exists, so the record follows changes made in
 * the scene.
 */
using System.Linq;
using Script._3DModelDisplay.VsImportItem;
using Script.AnalyzingTools;
using Script.GalmeNoAPI;
using Script.General.Managers;
using Script.Util;
using Script.Vignettes;
using Script.ViSuAPI;
using UnityEngine;
using ViSuSerializing;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// Scene item for a signal button: its title, the code of the signal it sends, and where it
/// stands. The description shown comes from the API's list of signals, by code.
/// </summary>
public class RvDESignalItem : RvDEItemAPI
{
	public const int CLASS_ID = 2007;

	/// <summary>
	/// Written at the start of each record; readBinarySpecificData reads the other fields only when
	/// the stored version equals this value.
	/// </summary>
	protected const string CURRENT_VERSION = "1.0";
	protected const string TYPE_IDENTIFIER = "SignalItem";

	public APISignal Signal;

	/// <summary>
	/// Kept copies of the signal's state: FillGameObjectFor applies them, and they are written when
	/// no live signal remains.
	/// </summary>
	private string m_signalCode;
	private Vector3 m_position;
	private Vector3 m_rotation;

	/// <summary>
	/// The live APISignal is not copied. The copy gets its own one when it is filled.
	/// </summary>
	public RvDESignalItem(RvDESignalItem originalSignal, bool keepSourceApiId = true,
		VsImportItem.VSItemDataType dataType = VsImportItem.VSItemDataType.User)
	{
		Name = originalSignal.Name;
		m_signalCode = originalSignal.m_signalCode;
		m_position = originalSignal.m_position;
		m_rotation = originalSignal.m_rotation;

		m_apiOriginalId = originalSignal.m_apiOriginalId;
		m_appState = originalSignal.m_appState;
		// The copy keeps the original's uuid, while the constructor taking an APISignal creates a
		// new one.
		m_uuid = originalSignal.m_uuid;
		m_itemDataType = dataType;

		// When false, the first FillGameObjectFor registers this copy as a newly added object
		// instead of a previous one.
		m_keepSourceApiId = keepSourceApiId;
	}

	public RvDESignalItem(APISignal signal)
	{
		Signal = signal;

		Name = signal.GetTitle();
		m_signalCode = signal.m_signalCode;
		m_position = signal.transform.position;
		m_rotation = signal.transform.rotation.eulerAngles;

		m_apiOriginalId = signal.ID;
		m_appState = (byte)signal.GetAppState();

		CreateNewUuid();
	}

	public RvDESignalItem()
	{
	}

	public override APIObjectType GetApiObjectType()
	{
		return APIObjectType.Signal;
	}

	public override int getClassId()
	{
		return CLASS_ID;
	}

	public override string type()
	{
		return TYPE_IDENTIFIER;
	}

	public override GameObject CreateGameObjectFor(VSDisplayContext theRepresentation)
	{
		return GameObject.Instantiate(GlobalManager.Instance.GetResources().APISignal);
	}

	public override void FillGameObjectFor(VSDisplayContext theRepresentation, GameObject toSet)
	{
		// The filled object's APISignal and this item now point to each other, so later writes
		// read from it.
		Signal = toSet.GetComponent<APISignal>();
		Signal.Item = this;

		string description = GlobalManager.Instance.APIManager.Signals.FirstOrDefault(signal => signal.Id == m_signalCode).Description;
		Signal.SetSignal(Name, m_signalCode, description);
		Signal.SetId(m_apiOriginalId);
		Signal.SetAppState(m_appState);

		Signal.transform.position = m_position;
		Signal.transform.rotation = Quaternion.Euler(m_rotation);

		// As for the other API items, the first fill registers the item as new.
		if (!m_keepSourceApiId)
		{
			GlobalManager.Instance.APIManager.RegisterNewlyAddedFormationObject(this, Signal);
			// Set to true so that any later fill of this item registers it as a previous object.
			m_keepSourceApiId = true;
		}
		else
		{
			GlobalManager.Instance.APIManager.RegisterPreviousObject(Signal);
		}

		// Formation items get no vignette; every other data type asks for one built from the
		// object.
		if (m_itemDataType != VsImportItem.VSItemDataType.Formation)
		{
			GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(
				VignetteGestionManager.TypeVignette.APIGameObject, null, new GameObjectHolderForVignette(toSet));
		}

		OnEndFullyCreating?.Invoke();
	}

	public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null)
	{
		string versionId_L = dis.ReadString();

		// With any other version string, only that string is read and all fields keep their
		// values.
		if (versionId_L == CURRENT_VERSION)
		{
			m_signalCode = dis.ReadString();
			// Vectors are read as System.Numerics values and converted, in the same order
			// writeBinarySpecificData writes them.
			m_position = ((System.Numerics.Vector3)dis.Read(typeof(System.Numerics.Vector3))).ToUnity();
			m_rotation = ((System.Numerics.Vector3)dis.Read(typeof(System.Numerics.Vector3))).ToUnity();
			m_apiOriginalId = dis.ReadInt64();
			m_appState = dis.ReadByte();
			m_uuid = dis.ReadString();
			// The data type is stored as a single byte, as it is written.
			m_itemDataType = (VsImportItem.VSItemDataType)dis.ReadByte();
		}
	}

	protected override int writeBinarySpecificData(RvBinaryWriterToJava w, string version, string format)
	{
		int res = 0;

		res += w.Write(CURRENT_VERSION);

		// A destroyed signal tests false, and the cached values are written then.
		if (Signal)
		{
			Name = Signal.GetTitle();
			m_signalCode = Signal.m_signalCode;
			m_position = Signal.transform.position;
			m_rotation = Signal.transform.rotation.eulerAngles;
			m_apiOriginalId = Signal.ID;
			m_appState = (byte)Signal.GetAppState();
		}

		// A null code is written as an empty string.
		res += w.Write(m_signalCode ?? "");
		res += w.Write(m_position.ToSystem());
		res += w.Write(m_rotation.ToSystem());
		res += w.Write(m_apiOriginalId);
		res += w.Write(m_appState);
		res += w.Write(m_uuid);
		res += w.Write((byte)m_itemDataType);

		return res;
	}

	public override GameObject GetGameObject()
	{
		// A destroyed APISignal tests false here, so this returns null once the scene object is
		// gone.
		return Signal ? Signal.gameObject : null;
	}
}
