using UnityEngine;
using UnityEngine.UI;
using ViSu.InternalRep;
using VisuApplication;
using DataBaseAccess;
using Debug = UnityEngine.Debug;

using ReadyPlayerMe;
using UnityEngine.Events;
using CrossSection;
using GraphAndChart;
using ViSu;

/// <summary>
/// Has no members, so adding it to an object gives no behaviour.
/// </summary>
public class UserMovementManager : MonoBehaviour
{
}
