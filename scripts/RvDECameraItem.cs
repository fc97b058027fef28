/*
 * Persists and restores a scene camera. The item snapshots an APICamera's transform, description,
 * field of view and miniature-icon flag and writes them to a versioned binary record. It rebuilds
 * a live camera through CreateGameObjectFor then FillGameObjectFor, keeps the component afterwards
 * and refreshes most cached fields from it before each write.
 */
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.AnalyzingTools;
using Script.General.Managers;
using Script.Interfaces;
using Script.Util;
using Script.ViSuAPI;
using Script.GalmeNoAPI;
using Script.Vignettes;
using UnityEngine;
using ViSuSerializing;
using SystemVector3 = System.Numerics.Vector3;
using Vector3 = UnityEngine.Vector3;

public class RvDECameraItem : RvDEItemAPI
{
	public const int CLASS_ID = 2008;

	private const string CURRENT_VERSION = "1.0";
	private const string TYPE_IDENTIFIER = "CameraItem";

	private APICamera m_camera;

	private string m_description;
	private bool m_isMiniatureIcon;
	private Vector3 m_position;
	private Vector3 m_rotation;
	private float m_fov;
	
	/// <summary>
	/// Unlike the sensor and audio copies, this one also takes the source's camera component. Until
	/// FillGameObjectFor replaces it, a write refreshes its values from the source item's camera.
	/// </summary>
	public RvDECameraItem(RvDECameraItem originalCamera, bool keepSourceApiId = true,
		VsImportItem.VSItemDataType dataType = VsImportItem.VSItemDataType.User)
	{
		m_camera = originalCamera.m_camera;

		Name = originalCamera.Name;
		m_description = originalCamera.m_description;
		m_fov = originalCamera.m_fov;
		m_isMiniatureIcon = originalCamera.m_isMiniatureIcon;

		m_position = originalCamera.m_position;
		m_rotation = originalCamera.m_rotation;

		m_apiOriginalId = originalCamera.m_apiOriginalId;
		m_appState = originalCamera.m_appState;
		m_uuid = originalCamera.m_uuid;
		m_itemDataType = dataType;

		m_keepSourceApiId = keepSourceApiId;
	}
	
	/// <summary>
	/// Only the name, transform, id and app state are taken here. The description, field of view
	/// and icon flag stay at their defaults until a write refreshes them from m_camera.
	/// </summary>
	public RvDECameraItem(APICamera camera)
	{
		m_camera = camera;

		Name = m_camera.name;
		m_position = m_camera.transform.position;
		m_rotation = m_camera.transform.rotation.eulerAngles;

		m_apiOriginalId = camera.ID;
		m_appState = (byte)camera.GetAppState();
		
		CreateNewUuid();
	}

	public RvDECameraItem()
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

	public override APIObjectType GetApiObjectType()
	{
		return APIObjectType.Camera;
	}

	public override void FillGameObjectFor(VSDisplayContext theRepresentation, GameObject toSet)
	{
		APICamera cameraL = toSet.GetComponent<APICamera>();
		m_camera = cameraL;
		cameraL.Item = this;

		cameraL.name = Name;
		cameraL.SetId(m_apiOriginalId);
		cameraL.SetAppState(m_appState);

		cameraL.Description = m_description;
		cameraL.IsMiniatureIcon = m_isMiniatureIcon;
		cameraL.Fov = m_fov;
		
		toSet.transform.position = m_position;
		toSet.transform.rotation = Quaternion.Euler(m_rotation);

		// New registration happens once; the flag is then set, so later fills register the camera
		// as existing.
		if (!m_keepSourceApiId)
		{
			GlobalManager.Instance.APIManager.RegisterNewlyAddedFormationObject(this, cameraL);
			m_keepSourceApiId = true;
		}
		else
		{
			GlobalManager.Instance.APIManager.RegisterPreviousObject(cameraL);
		}

		if (m_itemDataType != VsImportItem.VSItemDataType.Formation)
		{
			//Immediate creation of vignette
			GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(
				VignetteGestionManager.TypeVignette.APIGameObject, null, new GameObjectHolderForVignette(toSet));
		}
		
		// Tells the API manager its savable-object list changed; neither the sensor nor the audio
		// item makes this call.
		GlobalManager.Instance.APIManager.OnChangeToListSavableObject();
		
		OnEndFullyCreating?.Invoke();
	}

	public override GameObject CreateGameObjectFor(VSDisplayContext theRepresentation)
	{
		return GameObject.Instantiate(GlobalManager.Instance.GetResources().APICamera);
	}

	public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null)
	{
		string versionId_L = dis.ReadString();
		// Only an exact 1.0 match is read. Any other version consumes just the version string and
		// leaves every field as it was.
		if (versionId_L == CURRENT_VERSION)
		{
			m_position = ((SystemVector3)dis.Read(typeof(SystemVector3))).ToUnity();
			m_rotation = ((SystemVector3)dis.Read(typeof(SystemVector3))).ToUnity();
			
			m_description = dis.ReadString();
			m_apiOriginalId = dis.ReadInt64();
			m_appState = dis.ReadByte();
			m_uuid = dis.ReadString();
			m_itemDataType = (VsImportItem.VSItemDataType)dis.ReadByte();
			m_isMiniatureIcon = dis.ReadBoolean();
			m_fov = dis.ReadSingle();
		}
	}

	protected override int writeBinarySpecificData(RvBinaryWriterToJava w, string version, string format)
	{
		int res = 0;
		
		res += w.Write(CURRENT_VERSION);

		// The api id is not refreshed from the camera, so the written id is the one the item
		// already holds.
		if (m_camera)
		{
			m_position = m_camera.transform.position;
			m_rotation = m_camera.transform.rotation.eulerAngles;
			m_description = m_camera.Description;
			m_fov = m_camera.Fov;
			m_isMiniatureIcon = m_camera.IsMiniatureIcon;
			m_appState = (byte) m_camera.GetAppState();
		}
		
		res += w.Write(m_position.ToSystem());
		res += w.Write(m_rotation.ToSystem());
		res += w.Write(m_description);
		res += w.Write(m_apiOriginalId);
		res += w.Write(m_appState);
		res += w.Write(m_uuid);
		res += w.Write((byte)m_itemDataType);
		res += w.Write(m_isMiniatureIcon);
		res += w.Write(m_fov);
		
		return res;
	}

	public override GameObject GetGameObject()
	{
		if (!m_camera)
		{
			return null;
		}
		
		return m_camera?.gameObject;
	}
}
