/*
 * Each frame points this object at the target, then turns it 180 degrees so its back faces the
 * target instead.
 */
using UnityEngine;

public class AlwaysFaceObject : MonoBehaviour
{
    public GameObject m_target;

    // Update is called once per frame
    void Update()
    {
        if ( !m_target)
        {
            return;
        }

        gameObject.transform.LookAt(m_target.transform.position);
        transform.Rotate(0, 180, 0);
    }
}
