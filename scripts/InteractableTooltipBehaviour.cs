/*
 * Moves a tooltip nearer to or farther from the player's headset, along the line between them,
 * using the vertical thumbstick axis of the hovering hand. Start caches the input manager and the
 * ToolTipModel3D component. HoveringTooltipUpdate reads both on each call and does nothing once
 * the tooltip is anchored in the world.
 */
using JetBrains.Annotations;
using UnityEngine;

public class InteractableTooltipBehaviour : MonoBehaviour
{
    #region Variables
    
    [SerializeField] private float m_baseMovingStepPerUpdate = .1f;
    /// <summary>
    /// This is a dead zone on the vertical axis: with 0.25, a stick at y = 0.2 leaves the tooltip
    /// still.
    /// </summary>
    [SerializeField] private float m_minMagToConsiderMoving = 0.25f;
    [SerializeField] private float m_maxDistance = 10f;
    [SerializeField] private float m_minDistance = 0.5f;
    
    private Script.InputManager m_inputManager;
    private Script.Interaction.UI.ToolTipModel3D m_tooltip3DBehaviour;
    
    #endregion

    #region Methods
    
    private void Start()
    {
        m_inputManager = Script.InputManager.Instance;
        m_tooltip3DBehaviour = GetComponent<Script.Interaction.UI.ToolTipModel3D>();
    }
    
    public void HoveringTooltipUpdate([CanBeNull] VS.Interaction.VSHand hand)
    {
        if (!m_tooltip3DBehaviour || m_tooltip3DBehaviour.IsAnchoredInWorld) return;
        
        if (!hand)
        {
            if(Script.InputManager.IsVRMode()) Debug.LogError("hand can't be null when in VR mode");
            return;
        }
        
        var axis = new Vector2();
        
        // The left hand is read through ChooseMoveDirection and the right hand through
        // NavigateRadialMenu. Any other hand type leaves the axis at zero, so nothing moves.
        if (hand.handType == Valve.VR.SteamVR_Input_Sources.LeftHand)
        {
            axis = m_inputManager.ChooseMoveDirection.GetAxis(hand.handType);
        }
        else if (hand.handType == Valve.VR.SteamVR_Input_Sources.RightHand)
        {
            axis = m_inputManager.NavigateRadialMenu.GetAxis(hand.handType);
        }
        
        if (Mathf.Abs(axis.y) > m_minMagToConsiderMoving)
        {
            var playerPos = Script.VSPlayer.Instance.hmdTransform.position;
            var toolTipPos = transform.position;
            var vectorPlayerToTooltip = toolTipPos - playerPos;
            var distance = vectorPlayerToTooltip.magnitude;
                
            if (distance < m_maxDistance && distance > m_minDistance)
            {
                var directionVector = vectorPlayerToTooltip.normalized;
                    
                // The step grows with the square of the distance: with the defaults, 0.1 * 3² /
                // 1.5² gives 0.4 units per call at 3 units away, and 0.1 at 1.5 units.
                var movingStep = m_baseMovingStepPerUpdate * Mathf.Pow(distance, 2) / Mathf.Pow(m_minDistance + 1, 2) * directionVector;

                // Positive y pushes the tooltip away from the headset and negative y pulls it
                // closer. Each move is dropped if it would cross the matching distance limit.
                if (axis.y > 0)
                {
                    var newPos = toolTipPos + movingStep;
                    if ((newPos - playerPos).magnitude < m_maxDistance) transform.position = newPos;
                }
                else
                {
                    var newPos = toolTipPos - movingStep;
                    if ((newPos - playerPos).magnitude > m_minDistance) transform.position = newPos;
                }
            }
            else if (distance < m_minDistance)
            {
                // A tooltip that is too close is pushed out by m_minDistance along the same
                // direction; at m_maxDistance or beyond, nothing happens.
                var normalizedVect = vectorPlayerToTooltip.normalized;
                transform.position += m_minDistance * normalizedVect;
            }
        }
    }
    
    #endregion
}
