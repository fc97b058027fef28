using UnityEngine;

[ExecuteInEditMode]
public class TestRotation : MonoBehaviour
{
    public MeshRenderer mr;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        Vector3 direction = gameObject.transform.forward;

        // ExecuteInEditMode makes this turn 90 degrees every Update, in the editor too, about the
        // mesh's bounds center.
        gameObject.transform.RotateAround(mr.bounds.center, direction, 90f);
    }
}
