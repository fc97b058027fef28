using Script.General.Managers;
using UnityEngine;

namespace Script._3DModelDisplay
{
	/// <summary>
	/// This class handles the LOD configuration for a point cloud.
	/// It is used instead of its parents LODGroup class since Renderer is the base class for Mesh and all handled type of points cloud.
	/// </summary>
	public class PointCloudLodGroupUpdater : LodGroupUpdater
	{
		/// <summary>
		/// Called once the 3D object has been loaded.
		/// Configure the LOD for the 3D object.
		/// </summary>
		public void RefreshPointCloudLOD()
		{
			// A single LOD level: the renderer is culled once its screen-relative height drops
			// below the transition value.
			var lodLevelArray = new LOD[1];
			if (!m_meshRenderer)
			{
				m_meshRenderer = gameObject.GetComponentInChildren<MeshRenderer>();
			}
			var firstLodRendererArray = new Renderer[] { m_meshRenderer };
			// In VR mode the threshold is halved, e.g. a parameter of 0.2 becomes 0.1, so the
			// cloud stays visible down to a smaller screen size.
			lodLevelArray[0] = new LOD(VSPlayer.Instance.IsVRMode() ? GlobalManager.Instance.PointCloudLodParameter * 0.5f : GlobalManager.Instance.PointCloudLodParameter, firstLodRendererArray);

			if (!m_lodGroup)
			{
				// We add the component to the gameObject containing the mesh Renderer
				m_lodGroup = m_meshRenderer.gameObject.AddComponent<LODGroup>();
			}
			m_lodGroup.enabled = true;
			// Setting the LODs replaces any previous levels, so calling this again after a reload
			// keeps exactly one level.
			m_lodGroup.SetLODs(lodLevelArray);
			m_lodGroup.RecalculateBounds();
		}

		/// <summary>
		/// Disabled all LOD on this gameObject and its children
		/// </summary>
		public override void StopLod()
		{
			// We disable all LOD on this gameObject and its children
			if (m_lodGroup)
			{
				// Passing null clears the levels; the LODGroup component stays on the object and
				// is reused by the next refresh.
				m_lodGroup.SetLODs(null);
			}
		}
	}
}
