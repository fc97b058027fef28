/*
 * An empty MonoBehaviour class that declares no fields or methods.
 */
using UnityEngine;

public class PCParamWindow : MonoBehaviour
{
}
