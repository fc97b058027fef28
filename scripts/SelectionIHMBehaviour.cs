/*
 * Shows a selection arrows object and moves it to a given transform, either to its full position
 * or only to its height.
 */
using UnityEngine;

public class SelectionIHMBehaviour : MonoBehaviour
{
    public GameObject SelectionArrows;
    private void Start()
    {
    }

    private void Update()
    {
    }

    /// <summary>
    /// Update Arrows Position
    /// </summary>
    /// <param name="transform"></param>
    public void UpdateArrowsPosition(Transform transform)
    {
        SelectionArrows.SetActive(true);
        SelectionArrows.transform.position = transform.position;
    }

    public void UpdateArrowsPositionV2(Transform transform)
    {
        SelectionArrows.SetActive(true);
        Vector3 previousPosition = SelectionArrows.transform.position;
        // Keeps the arrows' x and z and takes only the target's y, so the arrows move vertically.
        SelectionArrows.transform.position = new Vector3(previousPosition.x, transform.position.y, previousPosition.z);
    }
}
