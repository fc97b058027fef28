/*
 * Hooks an object named Echangeur that enters this trigger. It marks the object hanged on its
 * remote-control behaviour, parents it to this hook, turns off its gravity and sets the shared
 * HangManager flag. Setting canHang to false from outside releases it on the next frame. Power
 * cubes that collide with the hook are destroyed.
 */
using UnityEngine;

public class CustomCrochetage : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }
    
    float timeEllapsed = 0;
    GameObject hangedObject = null;
    public bool canHang = true;
    // Update is called once per frame
    void Update()
    {
        if (hangedObject != null)
        {
            // The release happens only when the hooked object has a VSRemoteControlObjBehaviour.
            // Otherwise the reference stays, yet canHang is still set back to true, so a later
            // request must clear it again.
            if (!canHang)
            {
                if (hangedObject != null)
                {
                    VSRemoteControlObjBehaviour vsrco = hangedObject.GetComponent<VSRemoteControlObjBehaviour>();

                    if (vsrco != null)
                    {
                        vsrco.setHangedStatus(VSRemoteControlObjBehaviour.HangedStatus.NOT_HANGED);
                        
                        hangedObject.transform.parent = null;
                        hangedObject = null;
                    }
                }
                canHang = true;
            }

        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Only an exchanger is kept for release, so another collider entering later leaves the
        // hooked exchanger's reference alone.
        if (other.gameObject.name.Equals("Echangeur")) {
            hangedObject = other.gameObject;
            if (hangedObject != null)
            {
                hangedObject.GetComponent<VSRemoteControlObjBehaviour>().setHangedStatus(VSRemoteControlObjBehaviour.HangedStatus.HANGED);
                other.transform.SetParent(this.gameObject.transform);
                if (other.attachedRigidbody != null)
                {
                    other.attachedRigidbody.useGravity = false;
                }
                HangManager.isHanged = true;
            }
            Debug.Log(other.name);
        }
        

        
    }

    void OnCollisionEnter(Collision col)
    {
        if (col.gameObject.name == "prop_powerCube")
        {
            Destroy(col.gameObject);
        }
    }
}
