/*
 * Keeps a non-miniature tool's scale in step with the shared tablet size factor held by the power
 * wall manager, first by applying the current factor, then by following each resize event.
 */
using Script.General.Managers;
using UnityEngine;
using VS.Interaction;

public class AutomaticTabletResizer : MonoBehaviour
{
    private ToolBehaviour m_toolBehaviour;

    // Start is called before the first frame update
    void Start()
    {
        m_toolBehaviour = GetComponent<ToolBehaviour>();

        if(m_toolBehaviour == null || m_toolBehaviour.m_isMiniature)
        {
            Destroy(this);
            return;
        }

        GlobalManager.Instance.PowerWallManager.ActionPowerWallReziseAllTablets += SetTabletSize;
        transform.localScale = Vector3.one * GlobalManager.Instance.PowerWallManager.TabletsCurrentMultiplicativeSizeFactor;
    }

    private void OnDestroy()
    {
        GlobalManager.Instance.PowerWallManager.ActionPowerWallReziseAllTablets -= SetTabletSize;
    }

    public void SetTabletSize(float newRatio)
    {
        // Scales relative to the current size, for example a scale of 1.5 and a ratio of 2 give 3.
        transform.localScale *= newRatio;
    }
}
