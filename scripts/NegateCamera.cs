/*
 * Recenters XR tracking and offsets this object against the head at start, then each frame sets it
 * to the MainView object's position minus the right hand's.
 */
using UnityEngine;
using UnityEngine.XR;

public class NegateCamera : MonoBehaviour
{
    private GameObject mainView;

    void Start()
    {
        InputTracking.Recenter();
        this.gameObject.transform.Translate(-InputTracking.GetLocalPosition(XRNode.Head));
        mainView = GameObject.FindGameObjectWithTag("MainView");
    }

    void Update()
    {
        this.gameObject.transform.position = mainView.transform.position - InputTracking.GetLocalPosition(XRNode.RightHand);
    }
}
