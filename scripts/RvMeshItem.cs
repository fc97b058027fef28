/*
 * Loads a mesh item in two stages. It reads a transformation matrix and, outside the light format,
 * one discarded int; PrimInfoOptimized then reads the mesh data, and the world bounding box is
 * derived from its bounds. The primitive is kept in m_prim only when PrepareRead asked for meshes
 * to be kept. Otherwise LoadElement and FillGameObjectFor rebuild it by reopening the root group's
 * source file at m_transiantBufferStartIndex and reading the record again. FillGameObjectFor then
 * drops the reference unless it is to be kept. PrepareMeshForTexture separately gives a displayed
 * mesh planar UVs and a texture.
 */
using System;
using Script._3DModelDisplay;
using System.Collections.Generic;
using System.IO;
using Script._3DModelDisplay.Primitives.MainPrimitives;
using Script.AnalyzingTools;
using VS.Util;
using Script.Interaction.UI;
using static Script.General.Project.ProjectReader;
using ViSuSerializing;
using UnityEngine;
using UnityEngine.Rendering;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;
using Mesh = UnityEngine.Mesh;
using Random = UnityEngine.Random;
using Script.General;

public class RvMeshItem : RvDEItem {
	public static readonly int classId = 3416;

	protected bool m_bAppearanceIsCustom;

	private IFullMeshInfo m_prim;

	public override string type() {
		return "Mesh";
	}

	public override Vector3 InnerScale => Vector3.one * 1000f;

	public override int getClassId() {
		return classId;
	}

	public RvMeshItem() : base() {
	}





	/// <summary>
	/// The matrix is read even when skipping, so the stream position stays aligned for the mesh
	/// data that follows.
	/// </summary>
	private IFullMeshInfo ReadMyDataAndReturnPrimitive(BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer loaderAnalyzer = null) {

		if (loaderAnalyzer != null) {
			loaderAnalyzer.StartCounting(Analyzable.RvMeshItemReadAndSetMatrixTime);

		}

		// A header error is logged, and reading still continues into the mesh data from wherever
		// the stream stopped.
		try {
			var m = RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
			if (!bSkip) {
				setTransformationMatrix_DUM(m);
			}

			if (format == null || !format.Equals("light")) {
				dis.ReadInt32();
			}


		} catch (Exception e) {
			UnityEngine.Debug.LogError("readBinary of Mesh had an error : " + e);
		}


		if (loaderAnalyzer != null) {
			loaderAnalyzer.EndCounting(Analyzable.RvMeshItemReadAndSetMatrixTime);

		}

		if (!bSkip) {
			if (loaderAnalyzer != null) {
				loaderAnalyzer.StartCounting(Analyzable.RvMeshItemCreateAndCompileTime);

			}

			// Reads the mesh data from the same stream, directly after the header.
			var prim = PrimInfoOptimized.Read(this, dis, loaderAnalyzer);
			IFullMeshInfo info = prim;

			if (BB == null) {
				BB = new RvBox();
			}

			//bb calculation: multiplied by transformationmatrix scale, translation from the new centered object
			var size = prim.InnerBounds.size * this.m_transformationScale;
			var pos = prim.MtxFromCenteredToWorldInUnitySystem().GetPosition();


			var bounds = new Bounds(pos, size);
			BB.Set(bounds.min, bounds.max);

			if (loaderAnalyzer != null) {
				loaderAnalyzer.EndCounting(Analyzable.RvMeshItemCreateAndCompileTime);

			}


			setFullyCreated(true);
			return info;
		} else {
			// When skipping, the stream is advanced past the mesh data and nothing is retained.
			RvPrimIndexedMesh.skipPrimitiveFromFileBinary(dis, Name);
			//no need to keep in ram
			return null;
		}
	}


	//temp public
	public bool KeepPrimInRAM { get; set; }

	/// <summary>
	/// Has to run before readBinarySpecificData, because this flag decides whether the read
	/// primitive is retained.
	/// </summary>
	public override void PrepareRead(RvDEItemInstanceParam instanceParam) {
		KeepPrimInRAM = instanceParam.bKeepMeshes;
	}

	public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null) {
		if (model3dLoaderAnalyzer != null) model3dLoaderAnalyzer.StartCounting(Analyzable.RvMeshItemSpecificTime);

			var prim = ReadMyDataAndReturnPrimitive(dis, versionId, format, bSkip, model3dLoaderAnalyzer);
		if (KeepPrimInRAM) {
			m_prim = prim;
		}
		if (model3dLoaderAnalyzer != null) model3dLoaderAnalyzer.EndCounting(Analyzable.RvMeshItemSpecificTime);

	}

	/// <summary>
	/// Loads the mesh primitive for the given display type
	/// </summary>
	/// <param name="displayType"></param>
	/// <returns></returns>
	public override bool LoadElement(VSDisplayContext.DisplayType displayType) {
		// Runs under the lock returned for LOADING. It returns false when the item is already
		// loaded for that display type; otherwise it sets the loaded flag, whatever
		// ReloadPrimitive returns, and returns true.
		using (GetLockForFlag(LockFlags.LOADING)) {
			if (IsLoaded(displayType)) {
				return false;
			}

			// Reloads m_prim when it is missing or no longer valid.
			if (m_prim == null || !m_prim.IsValid) {
				m_prim = ReloadPrimitive();

			}
			SetLoadedFlag(true, displayType);
		}
		return true;
	}


	//current prim
	public  void Reload() {
		ReloadPrimitive();
	}

	private IFullMeshInfo ReloadPrimitive() {
		// Returns null when there is no parent group, root or transient data to locate the source
		// file.
		var root = ParentGroup?.GetRoot();
		var transiantData = root?.relatedTransiantData();
		if (transiantData == null) {
			return null;
		}

		var br = VSImportMSZ.fileToStream(new FileInfo(transiantData.filename), true, this.m_transiantBufferStartIndex);
		// The stream is used only if it is not already past this item's start offset, and it is
		// then positioned exactly there.
		if (br != null && br.Position <= m_transiantBufferStartIndex) {
			br.Position = m_transiantBufferStartIndex;

			var version = transiantData.versionId;
			var format = transiantData.internalFormat;
			var javaDis = new ViSuSerializing.BinaryReaderFromJava(new BinaryReader(br));
			// The generic item fields precede the specific data at that offset, so they are read
			// first. The specific read also resets the matrix, BB and fully-created state.
			readBinaryGeneric(javaDis, version, format, false);
			return ReadMyDataAndReturnPrimitive(javaDis, version, format, false);
		} else {
			Debug.LogError("we were given a wrong stream to Read self");

		}

		return null;
	}


	public override void FillGameObjectFor(VSDisplayContext context, GameObject gameobj) {

		var prim = m_prim ?? ReloadPrimitive();
		if (prim == null) {
			Debug.LogWarning("couldn't obtain primitive for " + Name + ". Aborting display.");
			return;
		}
		var mat = prim.MtxFromCenteredToWorldInUnitySystem();
		// An invalid matrix only renames the object, and nothing is drawn.
		if (!MatrixUtil.IsValid(mat)) {
			gameobj.name = Name + "(!invalid matrix!)";

			return;
		}

		// A primitive that has become invalid is read again from the file before display.
		if (!prim.IsValid) {
			Debug.LogWarning("Primitive for " + Name + ". Has been unloaded. Trying to hot-reload" +
				" This seems bad.");
			prim = ReloadPrimitive();

		}


		if (prim == null || !prim.IsValid) {
			Debug.LogWarning("couldn't obtain primitive for " + Name + ". Aborting display.");
			return;
		}


		// Once the primitive is in hand it is no longer needed here; a later display reloads it
		// via ReloadPrimitive.
		if (!KeepPrimInRAM) {
			//if we don't need it later just remove it and leave the buffer pointer.
			//if it later becomes invalid it will be reloaded.
			m_prim = null;
		}

		var mesh = this;

		//now once the contents are known allocate the main mesh
		PrimToMesh(context, gameobj, mesh, mat, prim);


	}

	private static void PrimToMesh(VSDisplayContext context, GameObject go, RvMeshItem item, Matrix4x4 matrix, IFullMeshInfo prim) {
		prim.ToMesh(item, context, go, matrix);
	}

	internal bool IsBehaviorHoveredOnly() {
		return m_fileTags != null && m_fileTags.Contains(ProjectFileTags.BehaviorHoveredOnly);
	}

	public static void PrepareMeshForTexture(GameObject gameObj, bool bRepeat, float scaleFactor) {
		if (gameObj == null) return;

		var mesh = gameObj.GetComponent<MeshFilter>().sharedMesh; // Your Mesh
		var meshRenderer = gameObj.GetComponent<MeshRenderer>();
		// In play mode the renderer's material is used; otherwise the shared material is used.
		var tempMat = Application.isPlaying
			? meshRenderer.material
			: meshRenderer.sharedMaterial; // Your material

		if (mesh == null || tempMat == null) return;

		var meshPos = new List<Vector3>();
		mesh.GetVertices(meshPos);
		var meshNormal = new List<Vector3>();
		mesh.GetNormals(meshNormal);

		if (meshPos == null || meshNormal == null) return;


		var globalbb = mesh.bounds;

		var meshUV = new Vector2[meshPos.Count];
		for (var i = 0; i < meshPos.Count; i++) {
			// Without bRepeat, each coordinate is normalised to 0..1 across the mesh bounds; with
			// it, the offset is multiplied by scaleFactor. For example, min x 0 and size 4 with
			// x=1 give U=0.25, or U=2 when repeating with scaleFactor 2.
			var U = (meshPos[i].x - globalbb.min.x) * (bRepeat ? scaleFactor : (1.0f / globalbb.size.x));
			var V = (meshPos[i].y - globalbb.min.y) * (bRepeat ? scaleFactor : (1.0f / globalbb.size.y));
			var W = (meshPos[i].z - globalbb.min.z) * (bRepeat ? scaleFactor : (1.0f / globalbb.size.z));

			//vertical wall case
			if (Mathf.Abs(meshNormal[i].y) > 0.5f) {
				meshUV[i] = new Vector2(U, W);
			} else if (Mathf.Abs(meshNormal[i].x) > 0.5f) {
				meshUV[i] = new Vector2(W, V);
			} else {
				meshUV[i] = new Vector2(U, V);
			}
		}

		mesh.uv = meshUV;

		// A new 2×2 texture is assigned. Repeat wrapping lets UVs beyond 1 tile it, while clamp
		// suits the 0..1 normalised case.
		var tempTexture = new Texture2D(2, 2);
		tempMat.SetTexture("_MainTex", tempTexture);
		tempMat.EnableKeyword("_SMOOTHNESS_TEXTURE_ALBEDO");
		if (bRepeat) {
			tempTexture.wrapMode = TextureWrapMode.Repeat;
		} else {
			tempTexture.wrapMode = TextureWrapMode.Clamp;
		}
	}
}
