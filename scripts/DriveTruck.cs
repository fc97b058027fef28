/*
 * Moves the object back and forth along its local X axis on a 20-second cycle while toggleMovement
 * is set. Its audio plays at full volume while moving and is muted when stopped.
 */
using UnityEngine;

public class DriveTruck : MonoBehaviour
{
    float timer;

    public bool toggleMovement;

    public static bool controlTruckStop;

    // Use this for initialization
    void Start ()
    {

    }

    // Update is called once per frame
    void Update ()
    {
        this.timer += Time.deltaTime;

        if (this.toggleMovement)
        {
            GetComponent<AudioSource>().volume = 1.0f;
            if (this.timer < 10)
            {
                this.gameObject.transform.Translate(new Vector3(-2f, 0, 0) * Time.deltaTime);
            }
            else
                if (this.timer > 10)
            {
                this.gameObject.transform.Translate(new Vector3(2f, 0, 0) * Time.deltaTime);
            }
        }
        else
        {
            GetComponent<AudioSource>().volume = 0.0f;
        }
        // The timer keeps running while stopped, so movement resumes mid-cycle. For example, 19.99
        // plus a 0.02 frame wraps to 0.01 and starts the negative-X leg.
        this.timer = this.timer % 20;
    }
}
