using Script;
using UnityEngine;

/// <summary>
/// Manages the rendering of a sprite-based cursor for desktop environments, ensuring the cursor follows the mouse position.
/// </summary>
public class CursorDesktopSprite : MonoBehaviour
{
    #region Attributes

    SpriteRenderer Renderer;
    [SerializeField] public GameObject m_cursor;
    RectTransform m_rectTransform;
    GameObject m_cursorInstance;
    Camera m_uiCamera;
    [SerializeField] public Sprite handCursor;

    #endregion
    
    #region Mono

    /// <summary>
    /// Hides the system cursor and instantiates the cursor object as a child of the parent transform.
    /// </summary>
    void Start()
    {
        // The system cursor is hidden only when a cursor prefab is set, and OnDestroy shows it
        // again.
        if (!m_cursor) return;
        Cursor.visible = false;
        // The player object must exist under this exact name, or Find returns null and this
        // throws.
        if (!m_rectTransform) m_rectTransform = GameObject.Find("Player ViSu Variant").GetComponent<VSPlayer>().GetOverlayCameraDesktopCanvas().GetComponent<RectTransform>();
        // The sprite is created under this object's parent, so it is placed in the parent's local
        // space.
        m_cursorInstance = Instantiate(m_cursor, transform.parent.transform);
        Renderer = m_cursorInstance.GetComponent<SpriteRenderer>();
        Renderer.sprite = handCursor;
        
        //Adjust scale of the sprite
        m_cursorInstance.transform.localScale = new Vector3(64, 64, 1);
        if (!m_uiCamera) m_uiCamera = GameObject.Find("Player ViSu Variant").GetComponent<VSPlayer>().GetOverlayCameraDesktopCanvas().GetComponent<Canvas>().worldCamera;
    }

    /// <summary>
    /// Updates the position of the cursor to match the mouse.
    /// </summary>
    void Update()
    {
        if (!m_cursorInstance) return;
        //Placing the cursor object at the mouse position.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            m_rectTransform, InputManager.Instance.MousePosition, m_uiCamera, out Vector2 pos);
        // A zero result is ignored, so the cursor stays put rather than jumping to the canvas
        // centre.
        if (pos != Vector2.zero) m_cursorInstance.transform.localPosition = pos;
    }

    /// <summary>
    /// Restores the default cursor visibility and destroys the rendered cursor object when this object is destroyed.
    /// </summary>
    void OnDestroy()
    {
        Cursor.visible = true;
        Destroy(m_cursorInstance);
    }

    #endregion
}
