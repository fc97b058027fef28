/*
 * Empty component that adds no behaviour of its own.
 */
using UnityEngine;

namespace Script.General
{
    public class ParentSerializeMeshes : MonoBehaviour
    {
    }
}
