/*
 * Declares an empty MonoBehaviour that adds no behavior to its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

using ReadyPlayerMe;
using UnityEngine.Events;

public class UserMovementManager : MonoBehaviour
{
}
