/*
 * A component whose Start and Update are empty, so it changes nothing at runtime.
 */
using UnityEngine;
using UnityEngine.UI;

public class MaskFitter : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
