/*
 * Holds a serialized edit-mode load flag; Awake performs no work.
 */
using UnityEngine;

public class DisableInEditor : MonoBehaviour 
{
    [SerializeField] bool m_forceLoadInEditMode = false;

    void Awake()
    {
    }
}
