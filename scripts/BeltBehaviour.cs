using Valve.VR.InteractionSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using VS.Interaction;
/// <summary>
/// The belt gameobject that allows us to select and move around all the 3D models in the scene 
/// </summary>
public class BeltBehaviour : MonoBehaviour
{
    /// <summary>
    /// The distance between the user and the belt in meters
    /// </summary>
    public float m_rayonInMeter;

    /// <summary>
    /// The distance between each wagon in angles
    /// </summary>
    public float m_stepsBetweenSlots;

    /// <summary>
    /// The number of slots in the belt
    /// </summary>
    public float m_nbOfSlots;

    /// <summary>
    /// The prefab of a single wagon
    /// </summary>
    public GameObject m_slotPrefab;


    /// <summary>
    /// The value to drag the belt up and down
    /// </summary>
    public float beltAltitudeDelta;

    private Vector3 m_rotationAxis;

    private void Start()
    {
        // Centres the slots on the belt's forward axis. Example: 5 slots at 20 degrees gives 40,
        // so the slots sit at -40, -20, 0, 20 and 40 degrees.
        float initial_angles = ((m_nbOfSlots - 1) * m_stepsBetweenSlots) /2 ;
        for (int i = 0; i< m_nbOfSlots; i++)
        {
            GameObject tempInstance =  Instantiate(m_slotPrefab, this.transform.position + this.transform.forward * m_rayonInMeter, Quaternion.identity, this.transform);
            tempInstance.transform.RotateAround(this.transform.position, this.transform.up, m_stepsBetweenSlots * i - initial_angles);
        }
    }

    void Update()
    {
        // replace the belt near the player
        // we get the player instance
        Player player = Player.instance;

        Vector3 headsetPosition = player.hmdTransform.localPosition;
        // Belt height is half the eye height plus the delta. For example, eye height 1.7 and delta
        // 0.1 give 0.95. Local coordinates assume the belt shares the headset's parent space.
        float MaxAllowedY = player.eyeHeight / 2.0f + beltAltitudeDelta; // to adapt the altitude

        // update its position to follow the player
        this.transform.localPosition = new Vector3(headsetPosition.x, MaxAllowedY, headsetPosition.z);

        // The belt faces the opposite of the guessed body direction, and yaw stays upright around
        // world up.
        Vector3 target = -player.bodyDirectionGuess;
        this.transform.localRotation = Quaternion.LookRotation(target, Vector3.up);
    }
}
