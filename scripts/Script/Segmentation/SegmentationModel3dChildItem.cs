/*
 * Draws one mesh clipped by the segmentation envelope. Initialize picks a material template from
 * the envelope shape and the source opacity, copies the source color and sets the clip keywords,
 * and Update pushes the envelope's pose, scale or radius into that material every frame so the
 * clip follows the envelope. Display keeps a visibility flag, mirrored into an optional
 * SegmentationState, that SetVisibilityMode turns into green or red tints.
 */
using System;
using Script.General.Managers;
using UnityEngine;
using UnityEngine.Serialization;
using static UserManager;


namespace Script.Segmentation
{
	public class SegmentationModel3dChildItem : MonoBehaviour
	{
		[SerializeField]
		Material m_sphereOpaqueVisibleMat = null;
		[SerializeField]
		Material m_sphereTransparentVisibleMat = null;
		[SerializeField]
		Material m_cubeOpaqueVisibleMat = null;
		[SerializeField]
		Material m_cubeTransparentVisibleMat = null;
		[SerializeField]
		Material m_cylinderOpaqueVisibleMat = null;
		[SerializeField]
		Material m_cylinderTransparentVisibleMat = null;
		[SerializeField]
		MeshFilter m_meshFilter;
		[SerializeField]
		MeshRenderer m_meshRenderer;

		/// <summary>
		/// When set, Display writes the visibility flag into this state as 1 or 0.
		/// </summary>
		public SegmentationState SegmentationState = null;

		static readonly int SectionPoint = Shader.PropertyToID("_SectionPoint");
		static readonly int WorldToObjectMatrix = Shader.PropertyToID("_WorldToObjectMatrix");
		static readonly int SectionScale = Shader.PropertyToID("_SectionScale");
		static readonly int Radius = Shader.PropertyToID("_Radius");

		Transform m_mainParent;
		Material m_material;
		SegmentationItem.SegmentationEnvelopeType m_segmentationEnvelopeType;
		float m_radius;
		GameObject m_envelope;
		Color m_initialColor;

		void Start()
		{
			// Takes the renderer's material and turns off plane clipping on it.
			m_material = m_meshRenderer.material;
			m_material.DisableKeyword("CLIP_PLANE");
		}

		void UpdateMaterialKeywords()
		{
			switch (m_segmentationEnvelopeType)
			{
				case SegmentationItem.SegmentationEnvelopeType.Sphere:
					m_material.DisableKeyword("CLIP_BOX");
					m_material.DisableKeyword("CLIP_CYLINDER");
					m_material.EnableKeyword("CLIP_SPHERE");
					if (m_mainParent)
					{
						m_material.SetVector(SectionPoint, m_mainParent.position);
						m_material.SetFloat(Radius, m_radius);
					}

					break;
				case SegmentationItem.SegmentationEnvelopeType.Cube:
					m_material.EnableKeyword("CLIP_BOX");
					m_material.DisableKeyword("CLIP_CYLINDER");
					m_material.DisableKeyword("CLIP_SPHERE");
					if (m_envelope)
					{
						// A unit-scale TRS is inverted so the shader maps world points into the
						// envelope's rotated frame, while scale is passed separately through
						// _SectionScale.
						var rotationMatrix = Matrix4x4.TRS(m_envelope.transform.position, m_envelope.transform.rotation, Vector3.one);
						m_material.SetMatrix(WorldToObjectMatrix, rotationMatrix.inverse);
						m_material.SetVector(SectionScale, m_envelope.transform.lossyScale);

					}
					break;
				case SegmentationItem.SegmentationEnvelopeType.Cylinder:
					m_material.DisableKeyword("CLIP_BOX");
					m_material.EnableKeyword("CLIP_CYLINDER");
					m_material.DisableKeyword("CLIP_SPHERE");
					break;
				default:
					break;
			}
		}

		public void Initialize(Mesh mesh, Material material, bool isFullyContained, Transform mainParent, SegmentationEnvelope segmentationEnvelope)
		{
			m_envelope = segmentationEnvelope.Representation;
			// The radius is captured once here; Update resends this value and does not read it
			// again.
			m_radius = segmentationEnvelope.GetSphereRadius();
			m_segmentationEnvelopeType = segmentationEnvelope.Type;

			m_meshFilter.mesh = mesh;
			m_mainParent = mainParent;


			// Source colors with alpha below 0.99 use the transparent template; an alpha of 0.5 is
			// transparent and 1.0 is opaque.
			var isTransparent = material.color.a < 0.99f;
			switch (m_segmentationEnvelopeType)
			{
				case SegmentationItem.SegmentationEnvelopeType.Sphere:
					m_material = new Material(isTransparent ? m_sphereTransparentVisibleMat : m_sphereOpaqueVisibleMat);
					break;
				case SegmentationItem.SegmentationEnvelopeType.Cube:
					m_material = new Material(isTransparent ? m_cubeTransparentVisibleMat : m_cubeOpaqueVisibleMat);
					break;
				case SegmentationItem.SegmentationEnvelopeType.Cylinder:
					m_material = new Material(isTransparent ? m_cylinderTransparentVisibleMat : m_cylinderOpaqueVisibleMat);
					break;
				default:
					break;
			}

			m_material.color = material.color;
			// Kept so SetVisibilityMode can return to the source color in visible-only mode.
			m_initialColor = m_material.color;
			m_meshRenderer.material = m_material;

			UpdateMaterialKeywords();
		}

		void Update()
		{
			// Depends on the parent and envelope set by Initialize.
			m_material.SetVector(SectionPoint, m_mainParent.position);
			switch (m_segmentationEnvelopeType)
			{
				case SegmentationItem.SegmentationEnvelopeType.Sphere:
					m_material.SetFloat(Radius, m_radius);
					break;
				case SegmentationItem.SegmentationEnvelopeType.Cube:
					var rotationMatrix = Matrix4x4.TRS(m_envelope.transform.position, m_envelope.transform.rotation, Vector3.one);
					m_material.SetMatrix(WorldToObjectMatrix, rotationMatrix.inverse);
					m_material.SetVector(SectionScale, m_envelope.transform.lossyScale);
					break;
				case SegmentationItem.SegmentationEnvelopeType.Cylinder:
					// The cylinder receives its matrix and scale only here, since
					// UpdateMaterialKeywords sets just its keywords.
					var rotationMatrix2 = Matrix4x4.TRS(m_envelope.transform.position, m_envelope.transform.rotation, Vector3.one);
					m_material.SetMatrix(WorldToObjectMatrix, rotationMatrix2.inverse);
					m_material.SetVector(SectionScale, m_envelope.transform.lossyScale);
					break;
				default:
					// An envelope type outside the three known shapes throws on every frame.
					throw new ArgumentOutOfRangeException();
			}
		}

		bool m_display = true;

		/// <summary>
		/// Records the flag only; the rendering changes when SetVisibilityMode next applies it.
		/// </summary>
		public void Display(bool display)
		{
			m_display = display;

			if (SegmentationState != null)
			{
				SegmentationState.Visible = display ? (byte)1 : (byte)0;
			}
		}

		public bool GetDisplay() => m_display;

		public void SetVisibilityMode(Visibility visibility)
		{
			var col = m_initialColor;
			// In hidden-only and both modes, displayed parts are tinted green and hidden parts
			// red; visible-only restores the source color.
			if (Visibility.HiddenOnly == visibility || Visibility.Both == visibility)
			{
				col = m_display ? Color.green : Color.red;
			}

			m_material.color = col;
			// The section color is green only when the mode is both and the part is displayed;
			// every other case is red.
			var sectionColor = Visibility.Both == visibility && m_display ? Color.green : Color.red;
			m_material.SetColor(Shader.PropertyToID("_SectionColor"), sectionColor);
		}
	}
}
