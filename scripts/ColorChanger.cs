using UnityEngine;

public class ColorChanger : MonoBehaviour
{
    [SerializeField] private MeshRenderer m_gameObjectMaterial;
    [SerializeField] private SpriteRenderer m_spriteRenderer;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    // Methode important pour changer la couleur de l'objet
    public void ChangeGameObjectColor()
    {
        // Either renderer may be unassigned, and each is tinted only if present.
        if (m_gameObjectMaterial)
        {
            // Reading .material gives this renderer its own material copy, so shared materials
            // keep their colour.
            m_gameObjectMaterial.material.color = Color.red;
        }

        if (m_spriteRenderer)
        {
            m_spriteRenderer.material.color = Color.red;
        }


    }
}
