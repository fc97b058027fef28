/*
 * Persists and restores a scene sensor. The item snapshots an APISensor's shape, transform, id and
 * app state and writes them to a versioned binary record. CreateGameObjectFor picks a prefab from
 * the shape, and FillGameObjectFor then applies the saved state. The shape must therefore be read
 * or copied before the object is created.
 */
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.AnalyzingTools;
using Script.General.Managers;
using Script.Interfaces;
using Script.Util;
using Script.Vignettes;
using UnityEngine;
using ViSuSerializing;
using Vector3 = UnityEngine.Vector3;
using Script.ViSuAPI;
using Script.GalmeNoAPI;

public class RvDESensorItem : RvDEItemAPI
{
	public const int CLASS_ID = 2006;

	protected const string CURRENT_VERSION = "1.0";
	protected const string TYPE_IDENTIFIER = "SensorItem";

	/// <summary>
	/// Set by FillGameObjectFor or by the capturing constructor. While it is set, writes pull the
	/// current state from it.
	/// </summary>
	public APISensor Sensor;

	private Vector3 m_position;
	private Vector3 m_rotation;

	private SensorShape m_shape;
	
	/// <summary>
	/// Copies the saved state but not the Sensor reference, so the clone has no live object until
	/// it is filled.
	/// </summary>
	public RvDESensorItem(RvDESensorItem originalSensor, bool keepSourceApiId = true,
		VsImportItem.VSItemDataType dataType = VsImportItem.VSItemDataType.User)
	{
		Name = originalSensor.Name;

		m_position = originalSensor.m_position;
		m_rotation = originalSensor.m_rotation;

		m_shape = originalSensor.m_shape;

		m_apiOriginalId = originalSensor.m_apiOriginalId;
		m_appState = originalSensor.m_appState;
		m_uuid = originalSensor.m_uuid;
		m_itemDataType = dataType;

		m_keepSourceApiId = keepSourceApiId;
	}
	
	public RvDESensorItem(APISensor sensor)
	{
		Sensor = sensor;

		Name = Sensor.name;
		m_position = Sensor.transform.position;
		m_rotation = Sensor.transform.rotation.eulerAngles;

		m_shape = Sensor.Shape;

		m_apiOriginalId = Sensor.ID;
		m_appState = (byte)Sensor.GetAppState();
		
		CreateNewUuid();
	}

	public RvDESensorItem()
	{
		
	}
	
	public override APIObjectType GetApiObjectType()
	{
		return APIObjectType.Sensor;
	}

	public override int getClassId()
	{
		return CLASS_ID;
	}

	public override string type()
	{
		return TYPE_IDENTIFIER;
	}

	public override void FillGameObjectFor(VSDisplayContext theRepresentation, GameObject toSet)
	{
		Sensor = toSet.GetComponent<APISensor>();

		Sensor.Item = this;

		// The name is applied through SetTitle rather than by renaming the component.
		Sensor.SetTitle(Name);
		Sensor.SetId(m_apiOriginalId);
		Sensor.SetAppState(m_appState);

		Sensor.Shape = m_shape;

		Sensor.transform.position = m_position;
		Sensor.transform.rotation = Quaternion.Euler(m_rotation);

		if (!m_keepSourceApiId)
		{
			GlobalManager.Instance.APIManager.RegisterNewlyAddedFormationObject(this, Sensor);
			m_keepSourceApiId = true;
		}
		else
		{
			GlobalManager.Instance.APIManager.RegisterPreviousObject(Sensor);
		}

		if (m_itemDataType != VsImportItem.VSItemDataType.Formation)
		{
			//Immediate creation of vignette
			GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(
				VignetteGestionManager.TypeVignette.APIGameObject, null, new GameObjectHolderForVignette(toSet));
		}

		OnEndFullyCreating?.Invoke();
		
	}

	public override GameObject CreateGameObjectFor(VSDisplayContext theRepresentation)
	{
		GameObject res;

		// Each known shape maps to its own prefab. An unknown value, such as a stream byte that
		// matches no SensorShape member, logs an error and returns null.
		switch (m_shape)
		{
			case SensorShape.Cube:
				res = GameObject.Instantiate(GlobalManager.Instance.GetResources().APISensorCube);
				break;
			case SensorShape.Cylinder:
				res = GameObject.Instantiate(GlobalManager.Instance.GetResources().APISensorCylinder);
				break;
			case SensorShape.Sphere:
				res = GameObject.Instantiate(GlobalManager.Instance.GetResources().APISensorSphere);
				break;
			default:
				Debug.LogError("[RvDEItemAPI] Error with shape value, couldn't create sensor.");
				return null;
		}

		return res;
	}

	public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null)
	{
		string versionId_L = dis.ReadString();

		// Only an exact 1.0 record is read. Other versions leave all fields unchanged after the
		// version string is consumed.
		if (versionId_L == CURRENT_VERSION)
		{
			// Shape comes first, before the transform, matching the write order.
			m_shape = (SensorShape)dis.ReadByte();
			
			m_position = ((System.Numerics.Vector3)dis.Read(typeof(System.Numerics.Vector3))).ToUnity();
			m_rotation = ((System.Numerics.Vector3)dis.Read(typeof(System.Numerics.Vector3))).ToUnity();
			m_apiOriginalId = dis.ReadInt64();
			m_appState = dis.ReadByte();
			m_uuid = dis.ReadString();
			m_itemDataType = (VsImportItem.VSItemDataType)dis.ReadByte();
		}
	}

	protected override int writeBinarySpecificData(RvBinaryWriterToJava w, string version, string format)
	{
		int res = 0;
		
		res += w.Write(CURRENT_VERSION);

		// A live sensor overrides the cached values, including the api id, before they are
		// written.
		if (Sensor)
		{
			m_shape = Sensor.Shape;
			m_position = Sensor.transform.position;
			m_rotation = Sensor.transform.rotation.eulerAngles;
			m_apiOriginalId = Sensor.ID;
			m_appState = (byte)Sensor.GetAppState();
		}

		// Written in the same order readBinarySpecificData expects.
		res += w.Write((byte) m_shape);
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
		if (!Sensor)
		{
			return null;
		}
		return Sensor?.gameObject;
	}
}
