/*
 * Gives every hand of the SteamVR player a HandRaycastForUI while the player is within 5 units of
 * this panel, and destroys those raycasters once the player is farther away.
 */
using Script.Interaction.SelectionSystem.Raycast;
using System.Linq;
using UnityEngine;
using Valve.VR.InteractionSystem;

public class MultiplayerPanelBehaviour : MonoBehaviour
{
    Player m_player;
    bool m_addRaycast;
    bool m_hasExitedFromTheArea = true;
    HandRaycastForUI[] m_raycastOnHandArray;

    private void Awake()
    {
        m_player = Player.instance;
        m_raycastOnHandArray = new HandRaycastForUI[m_player.handCount];
    }
    void Update()
    {
        float distance = Vector3.Distance(m_player.gameObject.transform.position, transform.position);
        // This is true only when every slot holds a live component. Unity's boolean test on a
        // destroyed component is false, so destroyed raycasters count as missing and are added
        // again when the player comes back.
        bool hand0AreAssigned = m_raycastOnHandArray.Aggregate(true, (current, rcH) => current && rcH);
        m_addRaycast = distance <= 5f && !hand0AreAssigned;
        m_hasExitedFromTheArea = distance > 5f;
        for (int i = 0; i < m_player.handCount; i++)
        {
            Hand hand = m_player.hands[i];
            if (m_addRaycast)
                m_raycastOnHandArray[i] = hand.gameObject.AddComponent<HandRaycastForUI>();
            else if (hand0AreAssigned && m_hasExitedFromTheArea && m_raycastOnHandArray[i])
                Destroy(m_raycastOnHandArray[i]);
        }
    }
}
