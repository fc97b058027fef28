/*
 * Gives a SteamVR hand a set of small sphere colliders that follow skeleton bones. Start creates
 * one child sphere for each listed bone index, and FixedUpdate moves each sphere to its bone's
 * position.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class VsHandPhysics : HandPhysics
{
    private readonly GameObject[] m_handColliders = new GameObject[6];
    /// <summary>
    /// Bone indices passed to GetBonePosition, paired by position with m_handColliders. Both arrays
    /// hold six entries.
    /// </summary>
    private readonly int[] m_handIndexes = { 1, 5, 10, 15, 20, 25 };

    // Called after Awake
    protected override void Start()
    {
        hand = GetComponent<Hand>();
        for (var i = 0; i < m_handIndexes.Length; i++)
        {
            m_handColliders[i] = CreateSphere();
            m_handColliders[i].name = "sphereHandCollider" + i;
        }
    }

    private GameObject CreateSphere()
    {
        var sphere = new GameObject();
        var sphereCollider = sphere.AddComponent<SphereCollider>();
        // The radius is in local units, so it scales with the hand's transform.
        sphereCollider.radius = 0.025f;
        sphere.transform.SetParent(transform);
        sphere.layer = LayerMask.NameToLayer("PostProcessing");
        return sphere;
    }

    // Called every Fixed Update
    protected override void FixedUpdate()
    {
        // Without a skeleton the spheres stay where they were last placed.
        if (hand.skeleton == null)
            return;
        for (var i = 0; i < m_handColliders.Length; i++)
            m_handColliders[i].transform.position = hand.skeleton.GetBonePosition(m_handIndexes[i]);
    }
}
