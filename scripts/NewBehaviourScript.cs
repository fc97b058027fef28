using Photon.Pun;
using UnityEngine;

/// <summary>
/// Has empty Start and Update methods and does nothing.
/// </summary>
public class NewBehaviourScript : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
