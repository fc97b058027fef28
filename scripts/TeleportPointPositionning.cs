/*
 * Each frame sets this object's local height to the negative of the tracked head's height, which
 * cancels it; for example, a head at 1.7 gives local y -1.7.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;
using Valve.VR;

public class TeleportPointPositionning : MonoBehaviour
{
    public SteamVR_Input_Sources handType;

    // Update is called once per frame
    void Update()
    {
        List<XRNodeState> nodeStates = new List<XRNodeState>();
        InputTracking.GetNodeStates(nodeStates);

        foreach (var n in nodeStates)
        {
            // Matches any XR node whose name contains "head" in any letter case. Every match is
            // applied, so the last one wins.
            if (InputTracking.GetNodeName(n.uniqueID).ToLower().Contains("head".ToLower()))
            {
                Vector3 localPosition;
                n.TryGetPosition(out localPosition);

                float vHeight = -localPosition.y;

                gameObject.transform.localPosition = new Vector3(0, vHeight, 0);
            }

        }
    }
}
