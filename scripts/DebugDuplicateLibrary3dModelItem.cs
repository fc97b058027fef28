/*
 * Inspector-exposed hook that asks the global 3D manager to duplicate the assigned library model
 * item at runtime.
 */
using Script.General.Managers;
using Script.Library3d;
using UnityEngine;

public class DebugDuplicateLibrary3dModelItem : MonoBehaviour
{
    public Library3dModelItem Library3dModelItem;

    public void Duplicate()
    {
        GlobalManager.Instance.Manager3D.DuplicateObjectRuntime(Library3dModelItem);
    }
}
