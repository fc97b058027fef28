/*
 * Asset holding two radial menu prefabs, one of them for desktop.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/ProgressBarRessources", order = 4)]
public class ProgressBarResources : ScriptableObject
{
    public GameObject RadialMenu;
    public GameObject RadialMenuForDesktop;
}
