/*
 * Holds a plan's floor, placement and sprite. Init fills them once and they are then exposed
 * read-only; the placement and sprite fields are serialized, while the floor reference is not.
 */
using Script.Pov.IO;
using UnityEngine;

public class PlanMetadata : MonoBehaviour
{
    private ProjectFloor m_projectFloor;

    [SerializeField] private Vector3 m_planPos;
    [SerializeField] private float m_planScale;
    [SerializeField] private float m_planRot;
    [SerializeField] private Sprite m_sprite;
    
    public SpriteRenderer m_spriteRenderer;

    public ProjectFloor Floor => m_projectFloor;
    public Sprite Sprite => m_sprite;

    public Vector3 PlanPos => m_planPos;

    public float PlanScale => m_planScale;

    public float PlanRot => m_planRot;
    
    void Awake()
    {
    }

    public void Init(ProjectFloor projectFloor, Vector4 scaleParams, Sprite planSprite)
    {
        m_projectFloor = projectFloor;
        // Init unpacks scaleParams as position x and z, then scale, then rotation: (3, 7, 0.5, 90)
        // gives PlanPos (3, 0, 7), PlanScale 0.5 and PlanRot 90, with y always 0.
        m_planPos = new Vector3(scaleParams.x, 0, scaleParams.y);
        m_planScale = scaleParams.z;
        m_planRot = scaleParams.w;
        m_sprite = planSprite;
    }
}
