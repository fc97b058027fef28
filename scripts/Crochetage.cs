using UnityEngine;

/// <summary>
/// Holds whatever enters its trigger: it colours it green, parents it to the hook and turns off its
/// gravity.
/// </summary>
public class Crochetage : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    float timeEllapsed = 0;
    GameObject hangedObject = null;
    // Update is called once per frame
    void Update()
    {
        // If the object ends up under a transform named "Crochet", it is released: detached and
        // given gravity again.
        if (hangedObject != null)
        {
            if (hangedObject.transform.parent != null && hangedObject.transform.parent.name.Equals("Crochet")) {

                hangedObject.GetComponent<Rigidbody>().useGravity = true;
                hangedObject.transform.parent = null;
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Any collider that enters is taken; it is coloured only if it has a MeshRenderer.
        hangedObject = other.gameObject;
        MeshRenderer meshRenderer = hangedObject.GetComponent<MeshRenderer>();
        if (meshRenderer != null)
        {
            meshRenderer.material.color = Color.green;
        }
        Debug.Log(other.name);
        other.transform.SetParent(this.gameObject.transform);
        if (other.attachedRigidbody != null)
        {
            other.attachedRigidbody.useGravity = false;
        }
        HangManager.isHanged = true;
    }

    /// <summary>
    /// A colliding object named "prop_powerCube" is destroyed.
    /// </summary>
    void OnCollisionEnter(Collision col)
    {
        if (col.gameObject.name == "prop_powerCube")
        {
            Destroy(col.gameObject);
        }
    }

}
