/*
 * Flips the target object's own active flag each time SwitchState is called.
 */
using UnityEngine;

public class SwitchActionner : MonoBehaviour
{
    [SerializeField]
    private GameObject m_target = null;

    public void SwitchState()
    {
        m_target.SetActive(!m_target.activeSelf);
    }
}
