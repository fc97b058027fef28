using System;
using System.Threading.Tasks;
using UnityEngine;

[Serializable]
public partial class Model3DManager : VSGenericManager
{
    public override void Initialize()
    {
        CreateModelHolders();
        InitializeProjectPart();
        ImportProjectModels();
        Initialized = true;
    }

    /// <summary>Ends once the project's models are read.</summary>
    public override Task<bool> InitProcess => m_projectModelsRead ?? base.InitProcess;

    public override void Update()
    {
        RunMainThreadActions();
    }

    public override void Destroy()
    {
        Initialized = false;
    }

    /// <summary>
    /// Where to stand to look at the bounds: back from their centre, horizontally towards the
    /// reference point (or in front of them when the reference is the centre), at the larger
    /// horizontal extent times the ratio, the head at the user's eye height above the bounds' bottom
    /// (the callers put the head there, so the user stands on the bottom's level).
    /// </summary>
    public static Vector3 CalculateBestPositionToTeleportToBasedOnTheExtentsOfTheCollider(Bounds bounds, Vector3 referencePoint, float teleportationDistanceRatio = 1.5f)
    {
        Vector3 direction = referencePoint - bounds.center;
        direction.y = 0f;
        if (direction.sqrMagnitude < 1e-6f)
            direction = Vector3.back;
        float distance = Mathf.Max(bounds.extents.x, bounds.extents.z) * teleportationDistanceRatio;
        Vector3 position = bounds.center + direction.normalized * distance;
        position.y = bounds.min.y + Script.VSPlayer.Instance.eyeHeight;
        return position;
    }
}
