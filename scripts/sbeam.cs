using UnityEngine;

public class sbeam : MonoBehaviour
{
    public float scrollSpeed = 0.5f;
    public Renderer rend;
    // Start is called before the first frame update
    void Start()
    {
        rend = GetComponent<Renderer>();
    }

    // Update is called once per frame
    void Update()
    {
        // The offset grows without bound; at 0.5 the texture scrolls half its width per second.
        float offset = Time.time * scrollSpeed;
        rend.material.SetTextureOffset("_MainTex", new Vector2(offset, 0));
    }

}
