/*
 * Shakes the camera around where it started: every randomUpdateTime seconds it picks a random
 * target within maxRange of that start, and each frame moves toward it at a speed scaled by the
 * mouse's horizontal position.
 */
using UnityEngine;

public class CameraMove : MonoBehaviour
{

    public Camera c;
    Vector3 startPosition;
    public float randomUpdateTime = 0.016666668f;
    public float maxRange = 1.0f;
    public float maxSpeed = 1.0f;
    Vector3 targetPosition;
    // Use this for initialization
    void Start () {
	
        c = GetComponent<Camera>();
        startPosition = c.transform.position;
    }
	
    // Update is called once per frame
    float timer = 0;
    void Update () {
        timer += Time.deltaTime;
        if (timer >= randomUpdateTime)
        {
            timer = 0;
            targetPosition = startPosition + Random.insideUnitSphere * maxRange;
        }

        // With the mouse at the left edge (x = 0) the camera stops moving, and at the right edge
        // it moves at the full maxSpeed.
        c.transform.position = Vector3.MoveTowards(c.transform.position, targetPosition, maxSpeed * Time.deltaTime * Input.mousePosition.x / Screen.width);
    }
}
