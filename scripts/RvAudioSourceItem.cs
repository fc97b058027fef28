/*
 * Persists and restores a scene audio source. The item holds a snapshot of an
 * AudioSourceObjectBehaviour's transform, playback settings and audio paths, writes it to a
 * versioned binary stream and reads it back. It rebuilds a live object through CreateGameObjectFor
 * followed by FillGameObjectFor. The default audio path is kept relative to the resources file's
 * internal documents folder and turned back into an absolute path when it is pushed to the
 * behaviour, so m_resourcesFile must be set before any path conversion. Once the item is filled or
 * captured, it keeps the behaviour and refreshes its fields from it on every write.
 */
using Script._3DModelDisplay.VsImportItem;
using Script.AnalyzingTools;
using Script.General;
using Script.General.Managers;
using Script.Util;
using Script.ViSuAPI;
using Script.GalmeNoAPI;
using Script.Vignettes;
using System;
using System.Collections.Generic;
using UnityEngine;
using VS.Util;
using Vector3 = UnityEngine.Vector3;

public class RvAudioSourceItem : RvDEItemAPI
{
	public const int CLASS_ID = 2009;

	/// <summary>
	/// Written at the head of each record. Readers compare against it, so records older than 1.2
	/// have no play-on-start byte and may get a fresh uuid.
	/// </summary>
	private const string CURRENT_VERSION = "1.2";
	private const string TYPE_IDENTIFIER = "AudioSourceItem";

	private AudioSourceObjectBehaviour m_audioSource;
	private Vector3 m_position;
	private Vector3 m_rotation;
	private string m_description;
	private bool m_isMiniatureIcon;

	private bool m_is3D = true;
	private bool m_isLooping;
	private float m_volume;
	private float m_maxDistance;
	/// <summary>
	/// Held relative to the resources file's internal documents folder; AudioFileGlobalPath gives
	/// the absolute form.
	/// </summary>
	private string m_defaultAudioLocalPath;
	private List<string> m_audioList;
	private bool m_playOnStart;

	public string AudioFileLocalPath
	{
		get
		{
			return GetLocalPathForAudioSource(m_defaultAudioLocalPath);
		}
	}

	public string AudioFileGlobalPath
	{
		get
		{
			return GetGlobalPathForAudioSource(m_defaultAudioLocalPath);
		}
	}
	
	public RvAudioSourceItem()
	{

	}

	/// <summary>
	/// Clones another item into a different resources file. SetResFile runs while the path is still
	/// null, so its re-relativizing step does nothing and the source's relative path is copied as
	/// is. The uuid and api id come from the source, and keepSourceApiId false makes the next
	/// FillGameObjectFor register the object as newly added.
	/// </summary>
	public RvAudioSourceItem(RvAudioSourceItem originalAudio, VsResourcesFile newResFile, 
		bool keepSourceApiId = true,
		VsImportItem.VSItemDataType dataType = VsImportItem.VSItemDataType.User)
	{
		SetResFile(newResFile);

		Name = originalAudio.Name;

		m_position = originalAudio.m_position;
		m_rotation = originalAudio.m_rotation;
		m_description = originalAudio.m_description;

		m_apiOriginalId = originalAudio.m_apiOriginalId;
		m_appState = originalAudio.m_appState;
		m_uuid = originalAudio.m_uuid;

		m_isMiniatureIcon = originalAudio.m_isMiniatureIcon;

		m_isLooping = originalAudio.m_isLooping;
		m_volume = originalAudio.m_volume;
		m_maxDistance = originalAudio.m_maxDistance;
		m_defaultAudioLocalPath = originalAudio.m_defaultAudioLocalPath;
		m_audioList = originalAudio.m_audioList;
		m_is3D = originalAudio.m_is3D;
		m_playOnStart = originalAudio.m_playOnStart;

		m_itemDataType = dataType;

		m_keepSourceApiId = keepSourceApiId;
	}
	
	/// <summary>
	/// Captures a live behaviour. The default resources file is set first because
	/// GetLocalPathForAudioSource reads m_resourcesFile, and a new uuid is always generated here.
	/// </summary>
	public RvAudioSourceItem(AudioSourceObjectBehaviour audioSourceObject)
	{
		SetResFile(GlobalManager.Instance.SessionManager.GetResPackFile().GetDefaultRes());

		m_audioSource = audioSourceObject;

		Name = m_audioSource.name;
		m_position = m_audioSource.transform.position;
		m_rotation = m_audioSource.transform.rotation.eulerAngles;
		m_description = m_audioSource.Description;
		m_apiOriginalId = m_audioSource.ID;
		m_appState = (byte)m_audioSource.GetAppState();

		m_isLooping = m_audioSource.IsLooping;
		m_isMiniatureIcon = m_audioSource.IsMiniatureIcon;
		m_volume = m_audioSource.Volume;
		m_maxDistance = m_audioSource.MaxDistance;
		m_defaultAudioLocalPath = GetLocalPathForAudioSource(m_audioSource.DefaultAudioGlobalPath);
		m_audioList = m_audioSource.AudioList;
		m_is3D = m_audioSource.Is3D;
		m_playOnStart = m_audioSource.PlayOnStart;

		CreateNewUuid();
	}

	public override void FillGameObjectFor(VSDisplayContext theRepresentation, GameObject toSet)
	{
		// AudioFileGlobalPath below dereferences the resources file, so an item read from a stream
		// without one falls back to the session default.
		if (m_resourcesFile == null)
		{
			SetResFile(GlobalManager.Instance.SessionManager.GetResPackFile().GetDefaultRes());
		}

		m_audioSource = toSet.GetComponent<AudioSourceObjectBehaviour>();
		m_audioSource.Item = this;

		m_audioSource.name = Name;
		m_audioSource.Description = m_description;
		m_audioSource.SetId(m_apiOriginalId);
		m_audioSource.SetAppState(m_appState);

		m_audioSource.IsLooping = m_isLooping;
		m_audioSource.IsMiniatureIcon = m_isMiniatureIcon;
		m_audioSource.Volume = m_volume;
		m_audioSource.MaxDistance = m_maxDistance;
		m_audioSource.DefaultAudioGlobalPath = AudioFileGlobalPath;
		m_audioSource.AudioList = m_audioList;
		m_audioSource.Is3D = m_is3D;
		m_audioSource.PlayOnStart = m_playOnStart;
		// Init runs only after every property is assigned, so it sees the restored settings.
		m_audioSource.Init();

		toSet.transform.position = m_position;
		toSet.transform.rotation = Quaternion.Euler(m_rotation);

		// A clone made with keepSourceApiId false is registered once as a new object. The flag is
		// then set, so a later refill registers it as an existing one.
		if (!m_keepSourceApiId)
		{
			GlobalManager.Instance.APIManager.RegisterNewlyAddedFormationObject(this, m_audioSource);
			m_keepSourceApiId = true;
		}
		else
		{
			GlobalManager.Instance.APIManager.RegisterPreviousObject(m_audioSource);
		}

		// Formation items get no immediate vignette.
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
		return GameObject.Instantiate(GlobalManager.Instance.GetResources().AudioSource);
	}

	/// <summary>
	/// Fields are read in exactly the order writeBinarySpecificData writes them, and the version
	/// string read first decides the optional parts.
	/// </summary>
	public override void readBinarySpecificData(ViSuSerializing.BinaryReaderFromJava dis, string versionId,
		string format, bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null)
	{
		string versionId_L = dis.ReadString();

		m_position = ( (System.Numerics.Vector3) dis.Read( typeof(System.Numerics.Vector3) ) ).ToUnity();

		m_rotation = ( (System.Numerics.Vector3) dis.Read( typeof(System.Numerics.Vector3) ) ).ToUnity();

		m_description = dis.ReadString();

		m_apiOriginalId = dis.ReadInt64();

		m_appState = dis.ReadByte();

		m_uuid = dis.ReadString();

		// A uuid is regenerated only for records below 1.2 that carry none. For example, a 1.1
		// record with an empty uuid gets a new one, while a 1.2 record with an empty uuid stays
		// empty.
		if (string.IsNullOrEmpty(m_uuid) && !FileVersionning.IsVersionSuperiorOrEqualTo(versionId_L, CURRENT_VERSION))
		{
			CreateNewUuid();
		}

		m_itemDataType = (VsImportItem.VSItemDataType) dis.ReadByte();

		m_isMiniatureIcon = dis.ReadBoolean();

		m_isLooping = dis.ReadBoolean();
		m_volume = dis.ReadSingle();
		m_maxDistance = dis.ReadSingle();
		m_defaultAudioLocalPath = dis.ReadString();
		m_audioList = new List<string>();
		// A count prefix is followed by that many strings; a count of zero gives an empty list.
		int size = dis.ReadInt32();
		for (int i = 0; i < size; i++)
		{
			m_audioList.Add(dis.ReadString());
		}
		m_is3D = dis.ReadBoolean();

		// Play-on-start exists only from 1.2 on, as one byte where any nonzero value means true. A
		// 1.1 record ends after the 3D flag and the flag defaults to false.
		if (FileVersionning.IsVersionSuperiorOrEqualTo(versionId_L, CURRENT_VERSION))
		{
			m_playOnStart = dis.ReadByte() > 0;
		}
		else
		{
			m_playOnStart = false;
		}
	}

	protected override int writeBinarySpecificData(ViSuSerializing.RvBinaryWriterToJava w, string version,
		string format)
	{
		int res = 0;

		// Always writes 1.2, so every record saved here includes the play-on-start byte.
		res += w.Write(CURRENT_VERSION);

		// When a live behaviour is attached, its current state overwrites the cached fields, so
		// scene edits are what gets saved. Without one, the last read or copied values are
		// written.
		if (m_audioSource)
		{
			Name = m_audioSource.name;
			m_position = m_audioSource.transform.position;
			m_rotation = m_audioSource.transform.rotation.eulerAngles;
			m_description = m_audioSource.Description;
			m_apiOriginalId = m_audioSource.ID;
			m_appState = (byte)m_audioSource.GetAppState();

			m_isLooping = m_audioSource.IsLooping;
			m_isMiniatureIcon = m_audioSource.IsMiniatureIcon;
			m_volume = m_audioSource.Volume;
			m_maxDistance = m_audioSource.MaxDistance;
			m_defaultAudioLocalPath = GetLocalPathForAudioSource(m_audioSource.DefaultAudioGlobalPath);
			m_audioList = m_audioSource.AudioList;
			m_is3D = m_audioSource.Is3D;
			m_playOnStart = m_audioSource.PlayOnStart;
		}

		res += w.Write(m_position.ToSystem());
		res += w.Write(m_rotation.ToSystem());
		res += w.Write(m_description);
		res += w.Write(m_apiOriginalId);
		res += w.Write(m_appState);
		res += w.Write(m_uuid);
		res += w.Write((byte)m_itemDataType);
		
		res += w.Write(m_isMiniatureIcon);
		
		res += w.Write(m_isLooping);
		res += w.Write(m_volume);
		res += w.Write(m_maxDistance);
		res += w.Write(m_defaultAudioLocalPath);
		// Count first, then each entry, matching the read loop.
		res += w.Write(m_audioList.Count);
		foreach (string path in m_audioList)
		{
			res += w.Write(path);
		}		
		
		res += w.Write(m_is3D);
		// Encoded as 1 or 0 to match the byte that is read back and tested for greater than zero.
		res += w.Write(m_playOnStart ? (byte)1 : (byte)0);
		return res;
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
		return APIObjectType.AudioSource;
	}

	public override GameObject GetGameObject()
	{
		// Unity's overloaded boolean test also treats a destroyed behaviour as missing, so null is
		// returned.
		if (!m_audioSource)
		{
			return null;
		}

		return m_audioSource?.gameObject;
	}

	public override void SetResFile(VsResourcesFile res)
	{
		base.SetResFile(res);

		// Passes an existing path through GetLocalPathForAudioSource with the newly assigned file,
		// so the stored path is recomputed against that file's internal documents folder.
		if (!string.IsNullOrEmpty(m_defaultAudioLocalPath))
		{
			m_defaultAudioLocalPath = GetLocalPathForAudioSource(m_defaultAudioLocalPath);
		}
	}

	/// <summary>
	/// Replaces the default audio. With handleExternalFileChanges, the old external file is removed
	/// while the item still holds the old path, and the new one is added after the path is updated.
	/// Formation units are then notified so they get marked dirty.
	/// </summary>
	public void UpdateDefaultAudioPath(string newPath, bool handleExternalFileChanges = true)
	{
		if (handleExternalFileChanges)
		{
			RemoveAudioSourceExternalFile();
		}
		m_defaultAudioLocalPath = GetLocalPathForAudioSource(newPath);
		if (handleExternalFileChanges)
		{
			AddAudioSourceExternalFile();
		}

		//Update formation data (just to mark them dirty)
		if (FormationData is Script.Formation.Data.FormationUnit)
		{
			FormationData.ChangedAudioSourceExternalFile(this);
		}
	}

	public bool TryAddAudioSourceExternalFileFromPath(string newImportedFile, out string newInternalFile)
	{
		return m_resourcesFile.TryAddAudioSourceExternalFileFromPath(newImportedFile, out newInternalFile);
	}

	/// <summary>
	/// Goes through GetGlobalPathForAudioSource first, so the input is resolved against the
	/// internal documents folder before it is made relative to it.
	/// </summary>
	private string GetLocalPathForAudioSource(string audioSourcePath)
	{
		return FileUtil.GetRelativePath(m_resourcesFile.GetInternalDocumentsFolderPath(), GetGlobalPathForAudioSource(audioSourcePath));
	}

	private string GetGlobalPathForAudioSource(string audioSourcePath)
	{
		return FileUtil.GetAbsolutePath(audioSourcePath, m_resourcesFile.GetInternalDocumentsFolderPath());
	}
	
	public void RemoveAudioSourceExternalFile()
	{
		m_resourcesFile.TryRemoveAudioSourceExternalFileFromData(this);
	}

	private void AddAudioSourceExternalFile()
	{
		m_resourcesFile.TryAddAudioSourceExternalFileFromData(this, null);
	}
}
