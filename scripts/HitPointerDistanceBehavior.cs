using UnityEngine;

public class HitPointerDistanceBehavior : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        float distance = (Camera.main.transform.position - transform.position).magnitude;

        // 1 = distance minimale
        if (distance < 1f)
            distance = 1;

        transform.localScale = new Vector3(distance, distance, distance);
    }
}
