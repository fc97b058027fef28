using Script.IHM.Premises;
using UnityEngine;

/// <summary>
/// Represents the projection of an other player on the floor of a level.
/// </summary>
public class FloorInteraction : MonoBehaviour
{
    /// <summary>
    /// The map sprite on which we represent the others.
    /// </summary>
    [SerializeField] 
    private SpriteRenderer m_keyPlanHintSpriteRenderer;

    /// <summary>
    /// The SpriteRender of the other player on the Key plan
    /// </summary>
    public SpriteRenderer UserIcon => m_keyPlanHintSpriteRenderer;
    
    /// <summary>
    /// The floor on which the other was projected.
    /// </summary>
    public RealFloorBehaviour GetPreviousFloorBehaviour() => m_previousRealFloorBehaviour;
    
    /// <summary>
    /// Previous floor on which the user was projected.
    /// </summary>
    private RealFloorBehaviour m_previousRealFloorBehaviour = null;
    
    /// <summary>
    /// Current floor on which the other represented user is projected
    /// </summary>
    private RealFloorBehaviour m_currentProjectFloor;
    
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
    
    
    /// <summary>
    /// Resets the alpha of the others.
    /// </summary>
    public void SetOtherKeyPlanAlphaToNormal()
    {
        if (!m_keyPlanHintSpriteRenderer)
        {
            // Fallback takes the second SpriteRenderer among this object and its children, so at
            // least two must exist.
            m_keyPlanHintSpriteRenderer = GetComponentsInChildren<SpriteRenderer>()[1];
        }
        
        Color spriteColor = m_keyPlanHintSpriteRenderer.color;
        // Full opacity is the normal state of the icon.
        spriteColor.a = 1; 
        m_keyPlanHintSpriteRenderer.color = spriteColor;
    }
    
    /// <summary>
    /// Sets the other representation to low alpha
    /// </summary>
    public void SetOtherKeyPlanHintAlpha() {
        if (!m_keyPlanHintSpriteRenderer)
        {
            m_keyPlanHintSpriteRenderer = GetComponentsInChildren<SpriteRenderer>()[1];
        }
        
        Color spriteColor = m_keyPlanHintSpriteRenderer.color;
        // Half opacity marks the icon as a hint.
        spriteColor.a = 0.5f; 
        m_keyPlanHintSpriteRenderer.color = spriteColor;
    }
    
    /// <summary>
    /// Gets the floor on which the other is currently projected.
    /// </summary>
    /// <returns>The current floor.</returns>
    public RealFloorBehaviour GetOtherCurrentFloor() => m_currentProjectFloor;

    /// <summary>
    /// Sets the other's floor on which is on.
    /// </summary>
    /// <param name="newFloor">The new floor.</param>
    public void SetOtherCurrentFloor(RealFloorBehaviour newFloor)
    {
        // The current floor becomes the previous one and loses this representation before the new
        // floor is stored. Passing the same floor removes the icon from it. Registering on the new
        // floor is not done here.
        m_previousRealFloorBehaviour = m_currentProjectFloor;
        if(m_previousRealFloorBehaviour)
            m_previousRealFloorBehaviour.RemovePlayerRepresentationToFloor(this);
        m_currentProjectFloor = newFloor;
    }

    
    /// <summary>
    /// Function executed when another user leaves the application
    /// </summary>
    private void OnDestroy()
    {
        // Detaches from both floors when the represented user's object is destroyed, so no floor
        // keeps a destroyed icon.
        if(m_previousRealFloorBehaviour)
            m_previousRealFloorBehaviour.RemovePlayerRepresentationToFloor(this);
        if (m_currentProjectFloor)
            m_currentProjectFloor.RemovePlayerRepresentationToFloor(this);
    }
}
