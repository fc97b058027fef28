/*
 * Sets _IsClashing on the renderer's material to 1 while touching an object on the 3D_Models_World
 * layer, and to 0 otherwise.
 */
using UnityEngine;

public class SimpleClash : MonoBehaviour
{
    public Collider collider;
    private Renderer _renderer;
    private Material m_material;

    public Renderer myRenderer
    {
        get => _renderer;
        set
        {
            // The material is captured only when myRenderer is assigned, so the collision
            // callbacks need it set first.
            m_material = value?.material;
            _renderer = value;
        }
    }

    private void OnCollisionStay(Collision other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("3D_Models_World"))
        {
            m_material.SetFloat("_IsClashing", 1);
        }
        else
        {
            // Contact with any other layer also resets the flag to 0.
            m_material.SetFloat("_IsClashing", 0);
        }
    }

    private void OnCollisionExit(Collision other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("3D_Models_World"))
        {
            m_material.SetFloat("_IsClashing", 0);
        }
    }
}
