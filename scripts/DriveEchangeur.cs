using UnityEngine;

/// <summary>
/// Moves the exchanger along local X at 0.2 units per second for 10 seconds, then back again.
/// </summary>
public class DriveEchangeur : MonoBehaviour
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
        this.timer = (this.timer + Time.deltaTime) % 20;

        if (toggleMovement)
        {
            if (this.timer < 10)
            {
                this.gameObject.transform.Translate(new Vector3(-0.2f, 0, 0) * Time.deltaTime);
            }
            else
                if (this.timer > 10)
            {
                this.gameObject.transform.Translate(new Vector3(0.2f, 0, 0) * Time.deltaTime);
            }

        }
        else
        {
            // The timer wraps at 20, so the outward and return legs alternate.
            this.timer = this.timer % 20;
        }
    }
}
