/*
 * Spawns a menu under a tracked XR hand while that hand is rolled over, and removes it otherwise.
 * Each frame it reads the right hand's local rotation if this GameObject's name contains "right"
 * in any letter case, and the left hand's rotation in every other case.
 */
using UnityEngine;
using UnityEngine.XR;

public class DisplayMenuHand : MonoBehaviour
{
    public enum DisplayPosition
    {
        InFront,
        Under
    }

    [SerializeField] public DisplayPosition m_displayPositon = DisplayPosition.Under;
    [SerializeField] private GameObject menuToDisplay;
    private GameObject actualMenu;
    private bool m_menuFlag = false;

    // Update is called once per frame
    void Update()
    {
        var rot = Vector3.zero;
        if (gameObject.name.ToLower().Contains("right"))
        {
            rot = InputTracking.GetLocalRotation(XRNode.RightHand).eulerAngles;
        }
        else
        {
            rot = InputTracking.GetLocalRotation(XRNode.LeftHand).eulerAngles;
        }

        var pos = gameObject.transform.position;
        if (m_displayPositon == DisplayPosition.Under)
        {
            // The roll window is 140 to 220 degrees, so z = 180 shows the menu and z = 90 or 300
            // removes it. The menu sits 0.1 units below along this transform's up. It is created
            // only once and parented so that it follows the hand.
            if (rot.z >= 140f && rot.z <= 220f)
            {
                pos = pos - 0.1f * gameObject.transform.up;
                if (actualMenu == null)
                {
                    actualMenu = Instantiate(menuToDisplay, pos,
                        Quaternion.LookRotation(gameObject.transform.up, gameObject.transform.forward));
                    actualMenu.transform.parent = gameObject.transform;
                }
            }
            else
            {
                Destroy(actualMenu);
            }
        }
    }
}
