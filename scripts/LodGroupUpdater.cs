using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

using Script.General.Managers;
using Script.Interaction.UI;

/// <summary>
/// This component adjusts the LOD of a specific gameobject.
/// </summary>
public class LodGroupUpdater : MonoBehaviour
{
    #region properties
    /// <summary>
    /// The current setting of the object is the LOD it belongs to.
    /// </summary>
    public ModelLODConfig.Data Category { get; set; }

    /// <summary>
    /// The total volume of the object
    /// </summary>
    public  float Volume
    {
        get
        {
            if (!m_meshRenderer)
            {
                return 0.0f;
            }

            Vector3 size = m_meshRenderer.bounds.size;
            // Axis-aligned world bounds, so a rotated mesh reports a larger volume than its own;
            // for example, size 2×3×4 gives 24.
            return size.x * size.y * size.z;
        }
    }
    #endregion

    #region all static
    /// <summary>
    /// Collects all LOD components in the scene that are attached to objects
    /// </summary>
    private static Collection<LodGroupUpdater> s_allLodsFor3DModels = new Collection<LodGroupUpdater>();
    #endregion

    #region protected fields
    /// <summary>
    /// The mesh render from the attached LOD gameObject
    /// </summary>
    protected MeshRenderer m_meshRenderer;
    #endregion

    #region lifecycle
    /// <summary>
    /// Add this component to the <see cref="s_allLodsFor3DModels"/> collection.
    /// </summary>
    public virtual void Awake()
    {
        m_meshRenderer = GetComponentInChildren<MeshRenderer>();
        ModelInfo modelInfo = GetComponent<ModelInfo>();
        if (modelInfo != null)
        {
            modelInfo.SetLodUpdater(this);
        }

        // Removed again in OnDestroy; the collection is static and outlives scene loads.
        s_allLodsFor3DModels.Add(this);
    }
    #endregion
    #region public
    /// <summary>
    /// The static coroutine that updates the LoDs.
    /// </summary>
    private static IEnumerator m_updateLodCoroutine;

    /// <summary>
    /// Static LOD updater. All 3D models refresh their LOD model in one shared coroutine.
    /// </summary>
    public static void RefreshAll(ModelLODConfig modelLODConfig)
    {
        // Only one refresh runs at a time; a new call abandons the earlier pass midway and starts
        // over with the new config.
        if (m_updateLodCoroutine != null)
        {
            GlobalManager.Instance.StopCoroutine(m_updateLodCoroutine);
        }

        m_updateLodCoroutine = RefreshAllLodsFor3DModels(modelLODConfig);
        GlobalManager.Instance.StartCoroutine(m_updateLodCoroutine);
    }

    /// <summary>
    /// Refresh LODs over the List given. Also set the time limiter
    /// </summary>
    private static IEnumerator RefreshAllLodsFor3DModels(ModelLODConfig modelLODConfig)
    {
        // The snapshot also lets components be added or destroyed while the coroutine is paused
        // without changing the loop's bounds; destroyed entries compare equal to null and are
        // skipped below.
        LodGroupUpdater[] arrayCopy = s_allLodsFor3DModels.ToArray(); // a copy ensures that the loop exactly terminates after all elements that where collected when the update started
        WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame(); // cached yield instruction

        // Code to wait for after 4 ms of execution
        int count = arrayCopy.Length;
        long startTime = System.DateTime.Now.Ticks;
        // 4 ms is 40,000 ticks, since one tick is 100 ns.
        long nextCoroutineWait = startTime + new System.TimeSpan(0, 0, 0, 0, 4).Ticks;

        for (int i = 0; i < count; i++)
        {
            LodGroupUpdater lodUpdater = arrayCopy[i];
            if (lodUpdater != null)
            {
                lodUpdater.RefreshLOD(modelLODConfig);
            }

            // wait for some millisec
            if (System.DateTime.Now.Ticks >= nextCoroutineWait)
            {
                // The time check runs after each model, so a frame can exceed 4 ms by the cost of
                // one refresh; the budget restarts after the yield rather than counting the paused
                // time.
                yield return waitForEndOfFrame;
                nextCoroutineWait = System.DateTime.Now.Ticks + new System.TimeSpan(0, 0, 0, 0, 4).Ticks;
            }
        }
    }

    /// <summary>
    /// Changes the LOD to a new state and recalculates the bounds.
    /// </summary>
    public virtual void RefreshLOD(ModelLODConfig modelLODConfig)
    {
        if (!m_meshRenderer)
        {
            // Fallback when Awake found no renderer in the children; only this object itself is
            // searched here.
            m_meshRenderer = gameObject.GetComponent<MeshRenderer>();
        }
        if (!m_meshRenderer)
        {
            return;
        }

        // Must come before the LOD is built, because it is expected to set Category, which is read
        // next.
        modelLODConfig.ParameterLodGroup(this);

        var lods = new LOD[1];
        // A single LOD level: the renderer is culled once its screen height falls below the
        // threshold. Halving it in VR keeps models visible longer, e.g. 0.02 becomes 0.01.
        lods[0] = new LOD(Category.Threshold * (Script.VSPlayer.Instance.IsVRMode() ? 0.5f : 1.0f), new Renderer[] { m_meshRenderer });

        if (!m_lodGroup)
        {
            m_lodGroup = m_meshRenderer.gameObject.GetComponent<LODGroup>();
            if (!m_lodGroup)
            {
                m_lodGroup = m_meshRenderer.gameObject.AddComponent<LODGroup>();
            }
        }
        m_lodGroup.enabled = true;

        m_lodGroup.SetLODs(lods);
        m_lodGroup.RecalculateBounds();
    }


    // this gameobject may need this to have normal rendering in certain circumstances
    public virtual void StopLod()
    {
        if (m_lodGroup)
        {
            // Passing null clears the levels, so the renderer is no longer culled by the group.
            m_lodGroup.SetLODs(null);
        }
    }
    #endregion

    #region private fields

    /// <summary>
    /// Lod group on the mesh renderer's gameobject that applies the LOD settings.
    /// </summary>
    protected LODGroup m_lodGroup;
    #endregion

    #region private methods
    /// <summary>
    /// Removes this component from the collection and destroys its lod group.
    /// </summary>
    private void OnDestroy()
    {
        s_allLodsFor3DModels.Remove(this);

        if (m_lodGroup)
        {
            Destroy(m_lodGroup);
        }
    }
    #endregion
}
