/*
 * Reads and writes a box primitive's binary record: a transformation matrix followed by three
 * floats, Lu, Lv and height, in that order. On a full read the matrix is converted to Unity axes
 * and stored, and then compileWithThisPrimitive builds the world bounding box from it. The matrix
 * must therefore be set before that call. FillGameObjectFor later places a shared box mesh using
 * the same matrix and InnerScale. Writing converts the matrix back and emits the fields in the
 * order the reader consumes them.
 */
using System;
using Script._3DModelDisplay;
using Script._3DModelDisplay.Primitives.MainPrimitives;
using Script.AnalyzingTools;
using Script.Interaction.UI;
using static Script.General.Project.ProjectReader;
using ViSuSerializing;
using UnityEngine;

public class RvGenericBoxItem : RvDEItem {
	public override int getClassId() {
		return classId;
	}

	private float m_Lu;
	private float m_Lv;
	private float m_height;


	/// <summary>
	/// Multiplies the matrix's per-axis scale by the box sizes component-wise. For example, a scale
	/// of (2,1,1) with Lu=1, Lv=3 and height=4 gives (2,3,4).
	/// </summary>
	public override Vector3 InnerScale => Vector3.Scale(SteamVR_Utils.GetScale(m_transformationMatrix), new Vector3(m_Lu, m_Lv, m_height));

	public static readonly int classId = 3431;

	public RvGenericBoxItem() : base() {
	}
	public RvGenericBoxItem(float lu, float lv, float height) : this() {
		m_Lu = lu;
		m_Lv = lv;
		m_height = height;
	}
	public override string type() {
		return "Box";
	}

	/** Reads datafrom file. */
	public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null) {
		if (model3dLoaderAnalyzer != null) {
			model3dLoaderAnalyzer.StartCounting(Analyzable.RvGenericBoxSpecificTime);
		}
		var myVersion = (versionId ?? "V1.0").Trim().ToLower();
		var matrixRead = false;
		var m = new Matrix4x4();
		try {
			// A skipped record still consumes the matrix and the three floats, so the reader
			// advances past it while the item's fields stay untouched.
			if (!bSkip) {
				m = RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
				m_Lu = dis.ReadSingle();
				m_Lv = dis.ReadSingle();
				m_height = dis.ReadSingle();
				matrixRead = true;
			} else {
				RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
				dis.ReadSingle();
				dis.ReadSingle();
				dis.ReadSingle();
			}
			// matrixRead is true only after a full read that did not throw. The matrix has to be
			// stored first because compileWithThisPrimitive reads m_transformationMatrix.
			if (matrixRead) {
				setTransformationMatrix_DUM(RvUtil.converterMysurveyToUnity(m));
				compileWithThisPrimitive();
				setFullyCreated(true);
			}
		} catch (Exception e) {
			Debug.LogError(e);
			Debug.LogError("Error readBinarySpecificData for the primitive, name: " + Name + " , Type: " + type());
		}
		if (model3dLoaderAnalyzer != null) {
			model3dLoaderAnalyzer.EndCounting(Analyzable.RvGenericBoxSpecificTime);
		}

	}

	protected override int writeBinarySpecificData(RvBinaryWriterToJava w, string version, string format) {
		// Only "v1.1" or "v1.3" is written, in the light or the complete format (the reader takes the
		// same data in both); every other combination throws.
		if (version == "v1.1" || version == "v1.3") {
			if (format == "light" || format == "complete") {
				// n sums the counts returned by each write. If a write throws, the partial sum is
				// still returned after logging.
				var n = 0;
				try {
					n += RvMatrixTransformation.writeBinary(RvUtil.converterMysurveyToUnity(m_transformationMatrix), w, version, format); // back to the file's axes (the change is its own inverse)
					n += w.Write(m_Lu);
					n += w.Write(m_Lv);
					n += w.Write(m_height);

				} catch (Exception e) {
					Debug.LogError(e);
					Debug.LogError("Error writeBinarySpecificData for the primitive, name: " + Name + " , Type: " + type());
				}
				return n;
			}
		}
		throw new NotImplementedException("ViSu only exports v1.1 or v1.3 item data for now. sorry");
	}

	public void compileWithThisPrimitive() {

		//define bb
		var box = new RvBox();
		// BB is replaced on every call, so extents from an earlier matrix or size never linger.
		BB = new RvBox();
		// Half sizes, on the matrix's axes as FillGameObjectFor draws the box: its height on column 1, Lv on column 2.
		var vec = new Vector3(m_Lu, m_height, m_Lv) * 0.5f;
		box.add(vec);
		box.add(-vec);
		var auxVect = new Vector3();
		// Transforms each of the 8 local corners by the matrix and grows BB around them, giving an
		// axis-aligned world box. For example, Lu=2, height=4 and Lv=6 give corners at (±1,±2,±3)
		// before transformation.
		for (var i = 0; i < 8; i++) {
			var pt = box.corner(i);
			auxVect.Set(pt.x, pt.y, pt.z);
			auxVect = m_transformationMatrix.MultiplyPoint(auxVect);
			BB.add(auxVect);
		}

	}


	public override void FillGameObjectFor(VSDisplayContext context, GameObject cube) {
		var cd = cube.GetComponent<MeshFilter>();
		// Uses the shared mesh at index 3 of the primitives table for every box.
		cd.sharedMesh = GlobalResources.m_primitivesTab[3];
		cd.mesh = cd.sharedMesh;
		var meshRenderer = cube.GetComponent<MeshRenderer>();
		// Adds a new BoxCollider on each call.
		cube.AddComponent<BoxCollider>();

		cube.transform.position = m_transformationMatrix.GetPosition();
		// The object's forward (z) axis follows matrix column 1 and its up (y) axis follows column
		// 2.
		cube.transform.rotation = Quaternion.LookRotation(m_transformationMatrix.GetColumn(1), m_transformationMatrix.GetColumn(2));
		cube.transform.localScale = InnerScale;

		// Items tagged BehaviorHoveredOnly start with their renderer disabled, but they still get
		// a collider and a material.
		var skipFirst = m_fileTags != null && m_fileTags.Contains(ProjectFileTags.BehaviorHoveredOnly);
		if (skipFirst && meshRenderer != null) {
			meshRenderer.enabled = false;
		}

		var customMat = GetMaterial();

		var m3di = cube.GetComponent<Model3DInfo>();
		UpdateMaterial(meshRenderer, customMat, m3di);
	}



}
