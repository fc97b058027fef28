/*
 * Shows three arrow objects as X, Y and Z axis gizmos on this GameObject. Start loads one arrow
 * prefab and three materials from Resources, clones the arrow three times, tints each clone and
 * parents it to this object. Update then moves every arrow to this object's position each frame
 * and turns it to follow one of the object's axes, and OnDestroy destroys the clones. Start must
 * run before Update, since Update reads the three fields that Start fills.
 */
using UnityEngine;


public class DrawAxis : MonoBehaviour
{
    public float size = 1f;
    [SerializeField] Material matX;
    [SerializeField] Material matY;
    [SerializeField] Material matZ;
    [SerializeField] HandObjectSelecter handSelector;
    private Vector3[] startVertices;
    private Vector3[] endVertices;
    private Vector3 mousePos;
    GameObject axisGameObject;
    GameObject xAxis;
    GameObject yAxis;
    GameObject zAxis;

    void Start()
    {
        // These loads overwrite any materials assigned in the Inspector.
        matX = Resources.Load<Material>("Materials/Axis/AxisX");
        matY = Resources.Load<Material>("Materials/Axis/AxisY");
        matZ = Resources.Load<Material>("Materials/Axis/AxisZ");

        
        axisGameObject = Resources.Load<GameObject>("UI/fleche");

        //xAxis
        xAxis = Instantiate(axisGameObject);
        xAxis.name = "xAxis";
        MeshRenderer rXAxis = xAxis.GetComponent<MeshRenderer>();
        // The material is set only when the clone has a MeshRenderer; otherwise the arrow keeps
        // its prefab look.
        if (rXAxis)
        {
            rXAxis.material = matX;
        }

        //yAxis
        yAxis = Instantiate(axisGameObject);
        yAxis.name = "yAxis";
        MeshRenderer rYAxis = yAxis.GetComponent<MeshRenderer>();
        if (rYAxis)
        {
            rYAxis.material = matY;
        }
       
        
        //zAxis
        zAxis = Instantiate(axisGameObject) ;
        zAxis.name = "zAxis";
        MeshRenderer rZAxis = zAxis.GetComponent<MeshRenderer>();
        if (rZAxis)
        {
            rZAxis.material = matZ;
        }


        xAxis.transform.SetParent(this.gameObject.transform);
        yAxis.transform.SetParent(this.gameObject.transform);
        zAxis.transform.SetParent(this.gameObject.transform);
    }
    void Update()
    {
        xAxis.transform.position = this.gameObject.transform.position;
        yAxis.transform.position = this.gameObject.transform.position;
        zAxis.transform.position = this.gameObject.transform.position;


        // Rotations are rebuilt each frame from this object's current axes, so the arrows follow
        // it as it turns; the X arrow gets forward = up and up = right.
        xAxis.transform.rotation = Quaternion.LookRotation(this.gameObject.transform.up, this.gameObject.transform.right);
        yAxis.transform.rotation = Quaternion.LookRotation(-this.gameObject.transform.forward,this.gameObject.transform.up);
        zAxis.transform.rotation = Quaternion.LookRotation(this.gameObject.transform.up, this.gameObject.transform.forward);


    }

    private void OnDestroy()
    {
        Destroy(xAxis);
        Destroy(yAxis);
        Destroy(zAxis);
    }
}
