/*
 * Marks a spot in the tutorial that fires UnityEvents when the player enters or leaves its
 * trigger, and it can optionally pin the player there. Trigger events are ignored while its
 * Renderer is missing or disabled, or while the movements manager reports the player as fixed in
 * space. Leaving swaps in the exit material. When m_fixPlayerPositionWhenEntering is set, entering
 * locks the player within m_allowedRadius of the landmark until ReleasePlayerPos is called.
 */
using Script;
using Script.General;
using Script.General.Managers;
using UnityEngine;
using UnityEngine.Events;

public class TutorialLandmark : MonoBehaviour
{
    //Change material behaviour
    [SerializeField] private Material m_exitMaterial;
    /// <summary>
    /// Holds the Renderer's material as it was at Start, which ResetStandardMaterial puts back.
    /// </summary>
    private Material m_mainMaterial;
    private Renderer m_renderer;

    [SerializeField] public UnityEvent actionOnEnteringLandmark;
    [SerializeField] public UnityEvent actionOnExitingLandmark;

    public const float MAX_RADIUS_ALLOWED_WHEN_FIXED = 0.5f;
    [SerializeField] private float m_allowedRadius = MAX_RADIUS_ALLOWED_WHEN_FIXED;

    [SerializeField] private bool m_fixPlayerPositionWhenEntering;

    /// <summary>
    /// Set once the player has been locked here, so repeated entering events do not lock again
    /// until ReleasePlayerPos clears it.
    /// </summary>
    bool m_wasAlreadyValidatedOnce;

    // Start is called before the first frame update
    void Start()
    {
        m_renderer = GetComponent<Renderer>();
        if (m_renderer)
        {
            m_mainMaterial = m_renderer.material;
        }

        if (m_fixPlayerPositionWhenEntering)
        {
            // The lock is added as a listener in code, so it runs alongside the entering event's
            // other listeners. OnDestroy removes it again.
            actionOnEnteringLandmark.AddListener(FixPlayerToThisLandmark);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!m_renderer || !m_renderer.enabled)
        {
            return;
        }
        
        // While the player is locked in place, neither entering nor exiting events fire from
        // triggers.
        if (GlobalManager.Instance.MovementsManager.IsFixedInSpace)
        {
            return;
        }

        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            actionOnEnteringLandmark.Invoke();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!m_renderer || !m_renderer.enabled)
        {
            return;
        }
        
        if (GlobalManager.Instance.MovementsManager.IsFixedInSpace)
        {
            return;
        }

        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            if (m_renderer)
            {
                // This is the same material that SetLandmarkChecked applies.
                m_renderer.material = m_exitMaterial;
            }

            actionOnExitingLandmark.Invoke();
        }
    }

    public void ResetStandardMaterial()
    {
        m_renderer.material = m_mainMaterial;
    }

    public void SetLandmarkChecked()
    {
        m_renderer.material = m_exitMaterial;
    }

    //To be sure that the invokation happens (since enter and exit can be different based on jumps
    public void InvokeBeginAction()
    {
        // Raising the event this way also runs FixPlayerToThisLandmark when that listener was
        // added, and it skips the renderer and fixed-in-space checks.
        actionOnEnteringLandmark?.Invoke();
    }
    
    public void InvokeEndAction()
    {
        actionOnExitingLandmark?.Invoke();
    }

    #region Fix Player
    void FixPlayerToThisLandmark()
    {
        if(m_wasAlreadyValidatedOnce)
        {
            return;
        }
        
        // The radius defaults to MAX_RADIUS_ALLOWED_WHEN_FIXED, which is 0.5.
        VSPlayer.Instance.LockAtPosition(transform.position, m_allowedRadius);
        m_wasAlreadyValidatedOnce = true;
    }

    public void ReleasePlayerPos()
    {
        VSPlayer.Instance.ReleasePosition();
        m_wasAlreadyValidatedOnce = false;
    }

    void OnDisable()
    {
        GlobalManager Gm = GlobalManager.Instance;
        if (!Gm)
        {
            return;
        }
        // Releases the lock only while the movements manager reports the player as fixed, and this
        // also clears m_wasAlreadyValidatedOnce.
        if (Gm.MovementsManager && Gm.MovementsManager.IsFixedInSpace)
            ReleasePlayerPos();
    }

    private void OnDestroy()
    {
        actionOnEnteringLandmark?.RemoveListener(FixPlayerToThisLandmark);
    }
    #endregion
}
