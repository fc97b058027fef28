/*
 * Builds a panel of miniature annotation objects, one per sprite the annotation chooser returns,
 * and spreads the work over several frames. SwitchImages starts a coroutine on GlobalManager. Its
 * first pass instantiates prefab children, and its second pass assigns the sprites, shrinks
 * oversized ones and keeps their colliders in step. The m_instantiationCoroutine field is shared
 * by these methods: it blocks overlapping runs and is cleared when a run ends. ForceRefreshImages
 * destroys the children and rebuilds them. Children report clicks through SelectThis, which keeps
 * one selected annotation for InstantiateSelectedAnnotation.
 */
using Script;
using Script.General.Managers;
using Script.Util;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Adds every sprite given by the annotation chooser as a child miniature.
/// </summary>
public class AnnotationImagePanelBehaviour : MonoBehaviour {
  [SerializeField]
  private AnnotationChooserBehaviour m_annotationChooser = null;

  [SerializeField]
  private VS.Interaction.ToolBehaviour m_toolBehaviour = null;

  [SerializeField]
  private GameObject m_annotationPrefab = null;

  private bool isShowingMultiplesImages = true;

  private Scrollbar m_scrollBar = null;

  private float m_scrollValue = 0.0f;

  public bool isNewVersion = false;

  /// <summary>
  /// Largest sprite bound allowed on either axis before a miniature is scaled down; its value feeds
  /// the resize ratio in SetSpriteAndResize.
  /// </summary>
  private float m_spriteBoundMaxSize = 0.09294872f;

  private AnnotationWithOptionalTextBehaviour m_selectedAnnotation = null;

  /// <summary>
  /// Number of children each pass handles before it waits for the end of the frame; with 3 and 7
  /// sprites, a pass yields after the 3rd and 6th items.
  /// </summary>
  public int maxCount = 3;
  IEnumerator m_instantiationCoroutine = null;

  /// <summary>
  /// Can be called after deleting or importing new images.
  /// </summary>
  private void ForceRefreshImages() {
    // Children are gathered first and then destroyed; Destroy only takes effect at the end of the
    // frame, so the old children briefly coexist with the new run's first items.
    var lChildList = new System.Collections.Generic.List<Transform>();

    int childCount = transform.childCount;
    for (int i = 0; i < childCount; i++) {
      lChildList.Add(transform.GetChild(i));
    }

    for (int i = 0; i < childCount; i++) {
      Destroy(lChildList[i].gameObject);
    }

    // Clearing the guard lets the following SwitchImages call start a fresh run even if one was
    // already registered.
    m_instantiationCoroutine = null;
    SwitchImages();
  }

  private void Awake() {
  }

  // Update is called once per frame
  void Update() {
  }

  void OnEnable() { }

  void Start() {
    SwitchImages();
  }

  /// <summary>
  /// Used for the button "New Image" and the Text component.
  /// </summary>
  public void SwitchImages() {
    Sprite[] sprites = m_annotationChooser.GetImages();
    // Only one instantiation run may exist at a time; the field is cleared when a run finishes, so
    // a later call starts a new one.
    if (m_instantiationCoroutine == null) {
      m_instantiationCoroutine = ImagesInstantiationCoroutine(sprites);
      // The run lives on GlobalManager rather than on this component, so OnDestroy has to stop it
      // explicitly.
      GlobalManager.StartChildCoroutine(m_instantiationCoroutine);
    } else {
      DebugUtil.Log(LogType.Log, "[ImagePanelBhv] Instantiation of images : the coroutine isn't null but it should have been.");
    }
  }

  /// <summary>
  /// First pass: it creates one child per sprite, in order, so spriteRenderers[i] later matches
  /// sprites[i].
  /// </summary>
  private IEnumerator ImagesInstantiationCoroutine(Sprite[] sprites) {
    System.Collections.Generic.List<SpriteRenderer> spriteRenderers = new System.Collections.Generic.List<SpriteRenderer>();
    HideSpriteOutsideRect hideSpriteOutsideRect = GetComponent<HideSpriteOutsideRect>();

    var currentCount = 0;
    var endOfFrameWait = new WaitForEndOfFrame();
    for (int i = 0; i < sprites.Length; i++) {

      GameObject annotationGO = Instantiate(m_annotationPrefab, transform);
      annotationGO.GetComponent<SelectAnnotationThroughPanel>().SetImagePanelBehaviour(this);
      annotationGO.GetComponent<AnnotationWithOptionalTextBehaviour>().IsMiniature = true;
      spriteRenderers.Add(annotationGO.GetComponent<SpriteRenderer>());
      annotationGO.GetComponent<AlwaysFacePlayer>().enabled = false;

      RectTransform annotTransform = annotationGO.GetComponent<RectTransform>();
      // Requires a HideSpriteOutsideRect on this object; the registered rect is what that
      // component checks.
      hideSpriteOutsideRect.m_annotationRectTransform.Add(annotTransform);
      // The second pass divides this base scale of 500 when a sprite is too large.
      annotTransform.localScale = new Vector3(500f, 500f, 2f);
      annotTransform.localRotation = Quaternion.identity;

      if (++currentCount >= maxCount) {
        currentCount = 0;
        yield return endOfFrameWait;
      }
    }
    // Nested run; the guard is cleared only after the sprite pass returns, including when it stops
    // early.
    yield return SetSpriteAndResize(spriteRenderers, sprites, endOfFrameWait);
    m_instantiationCoroutine = null;
  }

  private IEnumerator SetSpriteAndResize(System.Collections.Generic.List<SpriteRenderer> spriteRenderers, Sprite[] sprites, WaitForEndOfFrame waitForEndOfFrame) {
    var currentCount = 0;
    for (int i = 0; i < sprites.Length; i++) {
      var lSpriteRenderer = spriteRenderers[i];
      var lGO = lSpriteRenderer.gameObject;
      BoxCollider lCollider = lGO.GetComponent<BoxCollider>();
      AnnotationWithOptionalTextBehaviour lAnnot = lGO.GetComponent<AnnotationWithOptionalTextBehaviour>();

      // A child without the annotation script ends the pass, and any later miniatures get no
      // sprite.
      if (!lAnnot) {
        DebugUtil.Log(LogType.Log, "[Annotations]ImagePanelBhv :: Error while trying to get the AnnotationWithOptionalTextBhv script on GO " + lSpriteRenderer.gameObject.name);
        yield break;
      }

      // A trigger collider is added only when the prefab has none.
      if (!lCollider) {
        lCollider = lGO.AddComponent<BoxCollider>();
        lCollider.isTrigger = true;
        lCollider.center = new Vector3(0, 0, -0.004f);
      }

      lSpriteRenderer.sprite = sprites[i];

      var spriteBoundSizeOfCurrentSprite = lSpriteRenderer.sprite.bounds.size;

      // Magic numbers ratio for resizing sprites.
      // To reset size, just modify m_spriteBoundMaxSize.
      if ((spriteBoundSizeOfCurrentSprite.x > m_spriteBoundMaxSize)
        || (spriteBoundSizeOfCurrentSprite.y > m_spriteBoundMaxSize)) {
        var scale = lSpriteRenderer.transform.localScale;
        Vector3 resizedScale;
        float resizeRatio;
        if (spriteBoundSizeOfCurrentSprite.x > spriteBoundSizeOfCurrentSprite.y) {
          // Example: bounds x of 0.18589744 against the 0.09294872 limit gives a ratio of 2, so a
          // 500 scale becomes 250.
          resizeRatio = (spriteBoundSizeOfCurrentSprite.x / m_spriteBoundMaxSize);
          var resizedScaleX = (scale.x / resizeRatio);
          var resizedScaleY = (scale.y / resizeRatio);
          resizedScale = new Vector3(resizedScaleX, resizedScaleY, scale.z);
        }
        else {
          resizeRatio = (spriteBoundSizeOfCurrentSprite.y / m_spriteBoundMaxSize);
          var resizedScaleX = (scale.x / resizeRatio);
          var resizedScaleY = (scale.y / resizeRatio);
          resizedScale = new Vector3(resizedScaleX, resizedScaleY, scale.z);
        }
        lSpriteRenderer.transform.localScale = resizedScale;

        // The collider sits on the scaled object, so multiplying its local size by the ratio
        // cancels the shrink and keeps its world size unchanged.
        var spriteBoundsSize = lCollider.size;
        var newBoundsSizeX = spriteBoundsSize.x * resizeRatio;
        var newBoundsSizeY = spriteBoundsSize.y * resizeRatio;
        var newBoundsSize = new Vector3(newBoundsSizeX, newBoundsSizeY, spriteBoundsSize.z);

        lAnnot.GetBackgroundImage().transform.localScale *= resizeRatio;
        lCollider.size = newBoundsSize;
      }

      // Fixed width and a height from the texture aspect; 200x100 gives 0.0008547, while 100x1000
      // gives 0.01709, which is capped to 0.0065.
      var lHeightSizeRound = 0.001709402f * sprites[i].texture.height / sprites[i].texture.width;
      if (lHeightSizeRound > 0.0065) {
        lHeightSizeRound = 0.0065f;
      }
      lSpriteRenderer.size = new Vector2(0.001709402f, lHeightSizeRound);

      // Registers the sprite by name under the Application folder.
      lAnnot.InitializeImageReferences(lSpriteRenderer.sprite.name, AnnotationImages.ImageFolder.Application);

      if (++currentCount >= maxCount) {
        currentCount = 0;
        yield return waitForEndOfFrame;
      }
    }
  }

  /// <summary>
  /// Unselects the previously chosen miniature before storing the new one, so only one stays
  /// selected.
  /// </summary>
  public void SelectThis(SelectAnnotationThroughPanel selectAnnotationThroughPanel) {
    if (m_selectedAnnotation) {
      m_selectedAnnotation.GetComponent<SelectAnnotationThroughPanel>().Unselect();
    }
    m_selectedAnnotation = selectAnnotationThroughPanel.GetComponent<AnnotationWithOptionalTextBehaviour>();
  }

  /// <summary>
  /// Does nothing until a miniature has been selected.
  /// </summary>
  public void InstantiateSelectedAnnotation() {
    if (!m_selectedAnnotation) {
      return;
    }

    m_selectedAnnotation.InstantiateRealTool();

  }

  /// <summary>
  /// Stops a run that is still in progress so it does not keep working on destroyed children.
  /// </summary>
  private void OnDestroy() {
    if (m_instantiationCoroutine != null) {
      GlobalManager.StopChildCoroutine(m_instantiationCoroutine);
    }
  }
}
