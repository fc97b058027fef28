/*
 * Turns a SteamVR hand's scripted grab on this screen into a per-frame UV displacement.
 * HandHoverUpdate, sent while a hand hovers the Interactable, records the first hit point and the
 * hand. Update then raycasts from that hand each frame and publishes the change in texture
 * coordinate through DisplacementInMeshCoordinates, which PIDBehavior reads to pan. Releasing the
 * grab or losing the hand resets the displacement to zero.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

[RequireComponent(typeof(Interactable))]
public class TactilePidScreenBehaviour : MonoBehaviour
{
    [SerializeField] private Material paneMaterial;
    public int tactileStepCoef = 20;

    private Material m_paneMaterial;
    private Vector2 m_oldHitPosition = Vector2.zero;
    private bool m_firstInteractionDone;
    private Hand m_handInUse;

    /// <summary>
    /// UV change since the previous frame. It is zero when there is no hit, no grab or no hand.
    /// </summary>
    public Vector2 DisplacementInMeshCoordinates;
    private Vector2 m_currentHitPosition = Vector2.zero;

    private void Start()
    {
        m_paneMaterial = GetComponent<MeshRenderer>().material;
    }

    /// <summary>
    /// Starts tracking only on the first scripted grab; later hovers are ignored until Update ends
    /// the interaction. The ray starts 2 units behind the hand along the screen's forward direction
    /// and reaches 3 units, so it finds the screen anywhere from 2 behind to 1 ahead of the hand.
    /// </summary>
    private void HandHoverUpdate(Hand hand)
    {
        if (!m_firstInteractionDone)
        {
            if (hand.GetBestGrabbingType() == GrabTypes.Scripted)
            {
                var vForward = this.transform.forward;
                Ray ray = new Ray(hand.transform.position - vForward * 2.0f, vForward);

                // Unity fills textureCoord only for hits on a MeshCollider, so this object needs
                // one.
                if (GetComponent<MeshCollider>().Raycast(ray, out var hitInfo, 3.0f))
                {
                    var hitPosition = hitInfo.textureCoord;

                    m_handInUse = hand;
                    m_oldHitPosition = hitPosition;
                    m_currentHitPosition = hitPosition;
                    m_firstInteractionDone = true;
                }
            }
        }
    }


    private void Update()
    {
        if (m_firstInteractionDone)
        {
            if (m_handInUse)
            {
                if (m_handInUse.GetBestGrabbingType() == GrabTypes.Scripted)
                {
                    float axisLength = 0.05f;
                    var vForward = this.transform.forward;
                    // We reduce the length of the Ray to avoid ignoring the movement if the gameObjet is grabbed and  moved in direction of the user
                    Ray ray = new Ray(m_handInUse.transform.position - vForward * axisLength, vForward);
                    // A shorter back-offset of 0.05 keeps the hit even when the grabbed screen
                    // moves toward the user. A frame with no hit gives no displacement.
                    if (GetComponent<MeshCollider>().Raycast(ray, out var hitInfo, axisLength + 1.0f))
                    {
                        m_currentHitPosition = hitInfo.textureCoord;
                        // Example: hits at UV (0.40, 0.50) then (0.42, 0.50) give a displacement
                        // of (0.02, 0).
                        DisplacementInMeshCoordinates = m_currentHitPosition - m_oldHitPosition;
                        m_oldHitPosition = m_currentHitPosition;
                    }
                    else
                    {
                        DisplacementInMeshCoordinates = Vector2.zero;
                    }
                }
                else
                {
                    // The grab was released, so the next scripted hover starts a new interaction.
                    m_firstInteractionDone = false;
                    DisplacementInMeshCoordinates = Vector2.zero;
                }
            }
            else
            {
                m_firstInteractionDone = false;
                DisplacementInMeshCoordinates = Vector2.zero;
            }
        }
    }

    // Only use this function if any object ever whant to have a FIX HIT point to the pid
    public Vector2 GetNewCenter(Vector2 textureOffset, Vector2 mainTextureScale)
    {
        // Converts the previous and current hit UVs into texture coordinates under the given
        // offset and scale, negating any axis whose scale is below 1, and returns their
        // difference. Example: scale (2, 2), offset 0 and hits at 0.2 then 0.3 in x give 0.15 -
        // 0.1 = 0.05.
        int x = 1, y = 1;
        if (mainTextureScale.x < 1.0f) x *= -1;
        if (mainTextureScale.y < 1.0f) y *= -1;
        var oldTextureCoord = new Vector2(
            x * (m_oldHitPosition.x - textureOffset.x) / mainTextureScale.x,
            y * (m_oldHitPosition.y - textureOffset.y) / mainTextureScale.y
        );
        var newTextureCoord = new Vector2(
            x * (m_currentHitPosition.x - textureOffset.x) / mainTextureScale.x,
            y * (m_currentHitPosition.y - textureOffset.y) / mainTextureScale.y
        );
        return newTextureCoord - oldTextureCoord;
    }
}
