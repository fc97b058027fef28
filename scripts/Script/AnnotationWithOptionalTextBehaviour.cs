/*
 * A Unity annotation that can be held in VR: an icon sprite with an optional text field. Its image
 * is named by a reference string of the form "folder::name", which ParseImageReference splits into
 * m_imageFolderRef and m_annotationName, and CreateAnnotationReference rebuilds. Create and the
 * InstantiateRealTool methods lead into InitializeAnnotation, which sets the sprite, sizes the
 * colliders and registers the annotation with the session manager's annotation list. Later edits
 * (text, lock toggles, release from a hand) go through TryUpdateSession, which calls ToItem to
 * build or refresh an RvAnnotation3DItem and sends it as an update or a removal. The Content and
 * ImageReferenceProperty setters act only when the serializable component is present and not
 * controlled by the local user.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using NORRINO.Scripts;
using Script;
using Script._3DModelDisplay;
using Script.General;
using Script.General.Managers;
using Script.Interaction.SelectionSystem;
using Script.Interaction.SelectionSystem.Raycast;
using Script.Learning.Data;
using Script.Licensing.Cryptlex;
using Script.Network.Photon;
using Script.Serialization;
using Script.Serialization.Objects;
using static Script.Serialization.StandardSerialization;
using Script.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using VRKeys;
using VS;
using VS.Util;
using WebSocketSharp;

namespace Script
{
    /// <summary>
    /// ToItem serves IExportToDEItem, and the OnRaycastHover methods serve IRaycastable; grabbing
    /// and throwing come from ThrowableWithForce.
    /// </summary>
    public class AnnotationWithOptionalTextBehaviour : ThrowableWithForce, Annotation, IExportToDEItem, IRaycastable
    {
        /// <summary>
        /// When true, Awake destroys the serializable component, Start returns after the outline
        /// setup, and gripping spawns a full copy from m_prefab instead of grabbing this object;
        /// InitializeAnnotation sets it back to false.
        /// </summary>
        [SerializeField]
        private bool       m_isMiniature;
        /// <summary>
        /// Cloned by both InstantiateRealTool overloads; InitializeAnnotation also gives the game
        /// object this prefab's name.
        /// </summary>
        [SerializeField]
        private GameObject m_prefab;
        /// <summary>
        /// Awake overwrites this with InputManager.Instance, so any value set in the inspector is
        /// replaced.
        /// </summary>
        [SerializeField]
        private InputManager m_inputManager;

        [SerializeField]
        protected SerializableObjectBehaviour m_serializable;
        [SerializeField]
        protected GameObject   m_textGameObject;
        [SerializeField]
        protected TMP_InputField m_tmpInputField;

        /// <summary>
        /// Both layer fields are replaced in Awake by name lookups, and only the obsolete layer
        /// methods read them.
        /// </summary>
        [SerializeField]
        private int       m_overlayLayer;
        [SerializeField]
        private int       m_defaultLayer;
        /// <summary>
        /// SetMenuCanvasLayer gives both canvases the same sorting order.
        /// </summary>
        [SerializeField]
        private Canvas m_menuCanvas;
        [SerializeField]
        private Canvas m_confirmationCanvas;

        [SerializeField]
        protected SpriteRenderer m_icon;
        [SerializeField]
        private Image m_textBackground;
        
        /// <summary>
        /// Set on the text background when editing starts; m_nonEditingModeColor replaces it when
        /// editing closes.
        /// </summary>
        [SerializeField]
        private Color m_standardEditingModeColor = Color.white;
        /// <summary>
        /// Flashing alternates the icon between m_litColor and m_unlitColor every half second while
        /// editing.
        /// </summary>
        [SerializeField]
        private Color m_litColor                 = Color.green;
        [SerializeField]
        private Color m_unlitColor               = Color.white;
        /// <summary>
        /// Start passes this through the serializable's GetCorrectColor before SetUserOutline
        /// applies it to the outline image.
        /// </summary>
        [SerializeField]
        private Color m_outlineColor             = Color.green;
        /// <summary>
        /// Records the flashing phase; ClosingEditingMode resets it to true so the next edit starts
        /// by lighting the icon.
        /// </summary>
        private bool  m_isStandardColor          = true;
        [SerializeField]
        private Color m_nonEditingModeColor;

        [SerializeField]
        private GameObject       m_backgroundImage;
        [SerializeField]
        private RectTransform    m_outlineCanvasRect;
        [SerializeField]
        private Image            m_outlineImage;
        [SerializeField]
        private UnityEngine.UI.Outline  m_hoveredOutlineBehaviour;

        /// <summary>
        /// UpdateMenuButtons shows exactly one button from each lock/unlock pair, based on the
        /// AlwaysFacePlayer state.
        /// </summary>
        [SerializeField]
        private GameObject m_lockVerticalityButton;
        [SerializeField]
        private GameObject m_unlockVerticalityButton;
        [SerializeField]
        private GameObject m_lockRotationButton;
        [SerializeField]
        private GameObject m_unlockRotationButton;
        [SerializeField]
        private GameObject m_modifyTextButton;
        [SerializeField]
        private GameObject m_validateTextButton;

        public bool IsMiniature
        {
            get => m_isMiniature;
            set => m_isMiniature = value;
        }

        public GameObject GetIcon => m_icon.gameObject;
        public GameObject GetText => m_tmpInputField.gameObject;
        /// <summary>
        /// Set by ChangeOfImage once a sprite is applied, or by WaitForImageLoading on timeout;
        /// after that, incoming image references are ignored and the retry loop ends.
        /// </summary>
        protected bool      m_isSet            = false;
        /// <summary>
        /// Makes sure the sprite lookup starts only for the first accepted image reference.
        /// </summary>
        private bool      m_infoReceived     = false;
        /// <summary>
        /// Toggled by Click: the first click opens editing and the next one closes it.
        /// </summary>
        private bool      m_writingMode      = false;
        private bool      m_initialized      = false;
        private float     m_startingTextHeight;
        private bool      m_lockEditing;
        /// <summary>
        /// Kept so that ClosingEditingMode stops the same enumerator that EditingModeInitialisation
        /// started.
        /// </summary>
        private IEnumerator      m_flashingCoroutine;
        private Dictionary<int, string> m_learningEventsDictionary = new Dictionary<int, string>();
        /// <summary>
        /// Holds "folder::name"; for example, folder value 2 with name "arrow" gives "2::arrow".
        /// </summary>
        protected string          m_annotationReference = "";
        protected string          m_annotationName      = "";
        private   AlwaysFacePlayer m_alwaysFacePlayer;
        public    string          AnnotationName => m_annotationName;

        /// <summary>
        /// Text history for the Content setter. m_currentIndexOfChange points at the entry now
        /// shown, and -1 means the empty text before any recorded change.
        /// </summary>
        private List<string> m_listOfOrderedChanges = new List<string>();
        private int          m_currentIndexOfChange = -1;
        /// <summary>
        /// Cached by ToItem: the first call creates it and later calls refresh it in place.
        /// </summary>
        public  RvAnnotation3DItem Item { get; set; }

        /// <summary>
        /// Comes from the "state" metadata or the live app mode at creation, and is rewritten by
        /// every ToItem call.
        /// </summary>
        protected byte m_appState;
        /// <summary>
        /// Seconds of summed Time.deltaTime before WaitForImageLoading gives up.
        /// </summary>
        private const float MAX_WAITING_TIME_FOR_LOADING = 180f;
        private AnnotationImages.ImageFolder m_imageFolderRef;
        private const string SEPARATOR       = "::";

        /// <summary>
        /// Instantiates the global annotation prefab at the given position. It takes the app state
        /// from the "state" metadata when present; otherwise it uses the real-time mode. The shown
        /// InitializeAnnotationByReference sends no ADD to the session, unlike
        /// InitializeAnnotationByNameAndFolder.
        /// </summary>
        public static AnnotationWithOptionalTextBehaviour Create(GlobalManager gParams, string path, Vector3 position, RvMetadataSet metadataSet)
        {
            var clone           = Instantiate(gParams.GetResources().annotationPrefab);
            clone.transform.position = position;
            var script = clone.GetComponent<AnnotationWithOptionalTextBehaviour>();
            if (metadataSet.getMetadata("state") != null)
            {
                // int.Parse throws on non-numeric metadata. A value above 255 wraps in the default
                // unchecked context, so "300" becomes 44.
                script.m_appState = (byte)int.Parse(metadataSet.getMetadata("state").ToString());
            }
            else
            {
                script.m_appState = (byte) AppState.GetApplicationModeInRealTime(clone);
            }
            script.InitializeAnnotationByReference(path);
            return (script);
        }

        [SerializableEventAttribute]
        public string Content
        {
            get => m_tmpInputField.text;

            // Only remote-driven changes pass the check below; for a locally controlled
            // annotation, assigning this property does nothing. A value equal to the current text
            // counts as a step back in m_listOfOrderedChanges.
            set
            {
                var isGettingBackInTime = m_tmpInputField.text == value;
                if (m_serializable && !m_serializable.IsControlledByUser)
                {
                    if (isGettingBackInTime)
                    {
                        // With no recorded change (index -1), a repeated value is ignored.
                        if (m_currentIndexOfChange < 0 || m_currentIndexOfChange >= m_listOfOrderedChanges.Count)
                        {
                            return;
                        }

                        // Example: list ["a","ab"], index 1, text "ab". Receiving "ab" moves the
                        // index to 0 and shows "a". Receiving "ab" again is then a forward step:
                        // the index goes to 1, entry 1 is rewritten as "ab", and "ab" is shown.
                        m_currentIndexOfChange--;
                        SetDeserializedTextValue(m_currentIndexOfChange < 0 ? "" : m_listOfOrderedChanges[m_currentIndexOfChange]);
                    }
                    else
                    {
                        // A forward step only appends when the index passes the end of the list.
                        // When the index is still inside the list, the stored entry at that index
                        // takes the new value.
                        m_currentIndexOfChange++;
                        if (m_currentIndexOfChange >= m_listOfOrderedChanges.Count)
                        {
                            m_listOfOrderedChanges.Add(value);
                        }
                        else
                        {
                            m_listOfOrderedChanges[m_currentIndexOfChange] = value;
                        }
                        SetDeserializedTextValue(value);
                    }
                }
            }
        }

        [Obsolete]
        public int imageIndexProperty { get; set; }

        [SerializableEventAttribute]
        public int ImageFolderProperty
        {
            // The folder enum travels as its integer value.
            get => (int)m_imageFolderRef;
            set => m_imageFolderRef = (AnnotationImages.ImageFolder)value;
        }

        /// <summary>
        /// Older data stored an int image index; the attribute names ConvertIndexFromIntToString as
        /// the converter to the string reference.
        /// </summary>
        [SerializablePropertyVersioningAttribute(OldName = "imageIndexProperty", OldType = typeof(int), Converter = "ConvertIndexFromIntToString", Since = "0.0.0", Until = "2.0.1")]
        [SerializableEventAttribute]
        public string ImageReferenceProperty
        {
            get
            {
                // Rebuilt from the folder and name on every read, so a reference without a
                // separator such as "arrow" reads back in "folder::arrow" form.
                CreateAnnotationReference();
                return m_annotationReference;
            }
            set
            {
                // Ignored when empty, once a sprite is set, or when the local user controls the
                // object. Until a sprite is set, later values still replace and re-parse the
                // reference.
                if (!value.IsNullOrEmpty() && !m_isSet && !m_serializable.IsControlledByUser)
                {
                    m_annotationReference = value;
                    ParseImageReference();

                    if (!m_infoReceived)
                    {
                        var icon = m_icon;
                        // The learning step's images take precedence. If no sprite is found now,
                        // the coroutine retries each frame until one appears or the time limit
                        // passes.
                        if (!TrySettingSpriteByName(m_annotationName, m_imageFolderRef, icon, m_serializable.LearningStep))
                        {
                            StartCoroutine(WaitForImageLoading(m_annotationName, m_imageFolderRef, icon, m_serializable.LearningStep));
                        }
                    }

                    m_infoReceived = true;
                }
            }
        }

        /// <summary>
        /// Looks up the sprite by index in the learning step when there is one, otherwise in
        /// AnnotationImages. It returns only the sprite's name, or null when nothing is found.
        /// </summary>
        public string ConvertIndexFromIntToString(int index)
        {
            var spriteLoaded = m_serializable.LearningStep != null ? m_serializable.LearningStep.GetImage(index) : AnnotationImages.Get(index);
            if (!spriteLoaded)
            {
                Debug.LogError($"[Annotations] Converter from int to string :: Loaded sprite is null for index {index}");
                return null;
            }
            
            Debug.Log($"[Annotations] Converter from int to string called with {index} : return value is {spriteLoaded.name} ");
            return spriteLoaded.name;
        }

        /// <summary>
        /// Does nothing when the text already matches. Otherwise empty text hides the text object
        /// and any other text shows it, before the value is written.
        /// </summary>
        private void SetDeserializedTextValue(string value)
        {
            if (m_tmpInputField.text != value)
            {
                if (value == "")
                {
                    if (m_textGameObject.activeInHierarchy)
                    {
                        m_textGameObject.SetActive(false);
                    }
                }
                else
                {
                    if (!m_textGameObject.activeInHierarchy)
                    {
                        m_textGameObject.SetActive(true);
                    }
                }
                m_tmpInputField.text = value;
            }
        }
        
        

        /// <summary>
        /// Marks the selectable as an annotation for the trash. A miniature drops its serializable
        /// component, so it never takes part in serialization.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            m_inputManager = InputManager.Instance;

            m_overlayLayer = LayerMask.NameToLayer("HUDOverlay");
            m_defaultLayer = LayerMask.NameToLayer("Default");

            m_defaultSelectionable.m_trashType = DefaultSelectionnable.TrashableType.Annotation;

            if (!m_serializable)
            {
                m_serializable = GetComponent<SerializableObjectBehaviour>();
            }

            if (m_serializable && m_isMiniature)
            {
                Destroy(m_serializable);
            }

        }

        /// <summary>
        /// The outline runs for miniatures too. Past the miniature return, m_serializable is
        /// dereferenced without a check. PushingButtonBehaviour stays only on annotations the local
        /// user controls and is destroyed on the others.
        /// </summary>
        private void Start()
        {
            if (m_serializable)
            {
                m_outlineColor = m_serializable.GetCorrectColor(m_outlineColor);
            }
            if (m_outlineCanvasRect)
            {
                SetUserOutline();
            }

            if (m_isMiniature)
            {
                return;
            }

         
            UpdateMenuButtons();
            var pushingButtonBehaviour = GetComponent<PushingButtonBehaviour>();
            if (pushingButtonBehaviour != null)
            {
                if (m_serializable.IsControlledByUser)
                {
                    pushingButtonBehaviour.enabled = true;
                }
                else
                {
                    Destroy(pushingButtonBehaviour);
                }
            }
        }

        /// <summary>
        /// The outline shows only while connected to a network room and, when serializable, not in
        /// learning. Connected but learning, it is hidden.
        /// </summary>
        private void SetUserOutline()
        {
            var canShowOutline = PhotonNetworkManager.IsConnectedToRoom;
            
            if (m_serializable)
            {
                canShowOutline &= !m_serializable.IsLearning;
            }
            
            m_outlineCanvasRect.gameObject.SetActive(canShowOutline); 
            
            if (m_outlineImage)
            {
                m_outlineImage.color = m_outlineColor;
            }
        }

      

        protected override void Update()
        {
            base.Update();
            CheckForChangeOfFacePlayerState();
        }

        /// <summary>
        /// Runs every frame. AlwaysFacePlayer is kept enabled exactly when the local user controls
        /// the annotation, and it is written only when the two differ.
        /// </summary>
        private void CheckForChangeOfFacePlayerState()
        {
            if (m_isMiniature) {
                return;
            }
            
            var isControlledByUser = m_serializable.IsControlledByUser;
            var isEnabled = GetComponentAlwaysFacePlayer().enabled;
            
            if (isControlledByUser && !isEnabled || !isControlledByUser && isEnabled)
            {
                GetComponentAlwaysFacePlayer().enabled = !isEnabled;
            }
        }

        /// <summary>
        /// Spawns a full annotation at the miniature's pose with the same image. Sorting order 2
        /// draws its icon and menus above others while held, and OnDetachedFromHand resets them to
        /// 0, which also sends the session update.
        /// </summary>
        private GameObject InstantiateRealTool(Hand hand)
        {
            var go = GameObject.Instantiate(m_prefab, transform.position, transform.rotation);
            var script = go.GetComponent<AnnotationWithOptionalTextBehaviour>();
            script.InitializeAnnotationByNameAndFolder(m_annotationName, m_imageFolderRef);
            script.m_icon.sortingOrder = 2;
            script.SetMenuCanvasLayer(2);
            LicenseGlobalManager.Instance.UnitIncrementMetrics(LicenseMetrics.Metrics.AnnotationTool);
            
            return go;
        }

        /// <summary>
        /// Places the copy 0.5 units in front of the headset. No hand holds it, so the session is
        /// updated immediately instead of on release.
        /// </summary>
        public void InstantiateRealTool()
        {
            var go = GameObject.Instantiate(m_prefab, VSPlayer.Instance.hmdTransform.position + VSPlayer.Instance.hmdTransform.forward * 0.5f, transform.rotation);
            var script = go.GetComponent<AnnotationWithOptionalTextBehaviour>();
            script.InitializeAnnotationByNameAndFolder(m_annotationName, m_imageFolderRef);
            script.m_icon.sortingOrder = 2;
            script.SetMenuCanvasLayer(2);
            LicenseGlobalManager.Instance.UnitIncrementMetrics(LicenseMetrics.Metrics.AnnotationTool);
            script.TryUpdateSession();
        }
        
        public void SetMenuCanvasLayer(int i)
        {
            m_menuCanvas.sortingOrder = i;
            m_confirmationCanvas.sortingOrder = i;
        }

        /// <summary>
        /// Sets the name, folder and reference only; the sprite, registration and session stay
        /// untouched.
        /// </summary>
        public  void InitializeImageReferences(string imageName, AnnotationImages.ImageFolder folderType)
        {
            m_annotationName = imageName;
            m_imageFolderRef = folderType;
            CreateAnnotationReference();
        }
        
        /// <summary>
        /// The reference must exist before AddAnnotationToSession, because ToItem builds a new item
        /// from m_annotationReference.
        /// </summary>
        public void InitializeAnnotationByNameAndFolder(string imageName, AnnotationImages.ImageFolder folder = AnnotationImages.ImageFolder.Application)
        {
            m_annotationName = imageName;
            m_imageFolderRef = folder;
            CreateAnnotationReference();

            InitializeAnnotation();
            AddAnnotationToSession();
        }

        /// <summary>
        /// Annotations created during learning are never sent to the session.
        /// </summary>
        protected virtual void AddAnnotationToSession()
        {
            if (m_serializable && m_serializable.WasCreatedDuringLearning )
            {
                return;
            }
            GlobalManager.Instance.SessionManager.OnEditableUpdate(ToItem() as RvAnnotation3DItem, SessionManager.ActionType.ADD);
        }
        
        /// <summary>
        /// The reference is parsed into name and folder first, because InitializeAnnotation looks
        /// the sprite up by those two fields.
        /// </summary>
        public virtual void InitializeAnnotationByReference(string imageReference)
        {
            m_annotationReference = imageReference;
            ParseImageReference();
            InitializeAnnotation();
        }

        /// <summary>
        /// Searches by name and folder only, with no learning step. On failure it logs and keeps
        /// the default collider. Annotations created during learning are left out of the annotation
        /// list.
        /// </summary>
        private void InitializeAnnotation()
        {
            if (!TrySettingSpriteByName(m_annotationName, m_imageFolderRef, m_icon))
            {
                DebugUtil.Log(LogType.Error, "[Annotation] Couldn't find " + m_annotationName +  " in " + m_imageFolderRef + "folder ");
            }

            gameObject.name                                               = m_prefab.name;
            // A one-element array whose element is null.
            gameObject.GetComponent<DefaultSelectionnable>().hideHighlight = new GameObject[1];
            m_isMiniature = false;

            if (m_serializable)
            {
                m_serializable.Initialize();

                if (!m_serializable.WasCreatedDuringLearning)
                {
                    AddToAnnotationList();
                }
            }
            else
            {
                AddToAnnotationList();
            }
        }
        
        protected virtual void AddToAnnotationList()
        {
            GlobalManager.Instance.SessionManager.AddToAnnotationList(this);
        }

        /// <summary>
        /// Makes the icon collider a trigger matching the sprite's local width and height, 0.05
        /// deep and shifted 0.004 toward -z. For non-miniatures, the outline canvas is sized to
        /// 110% of the sprite in canvas units: a 0.2 wide sprite at canvas scale 0.001 gives 0.2 ×
        /// 1.1 / 0.001 = 220.
        /// </summary>
        private void SizeColliderAccordingToSprite(BoxCollider spriteCollider, SpriteRenderer spriteRenderer)
        {
            if (spriteRenderer && spriteCollider)
            {
                spriteCollider.isTrigger = true;
                Vector3 spriteSize = spriteRenderer.localBounds.size;
                spriteCollider.size = new Vector3(spriteSize.x, spriteSize.y, .05f);
                spriteCollider.center = new Vector3(0, 0, -.004f);
                m_startingTextHeight = spriteCollider.size.y;

                if (m_isMiniature)
                {
                    return;
                }

                if (m_outlineCanvasRect && m_outlineImage)
                {
                    var size = m_outlineCanvasRect.sizeDelta;
                    Vector3 canvasScale = m_outlineCanvasRect.localScale;
                    Vector2 spriteSize2d = new Vector2(spriteSize.x, spriteSize.y);
                    
                    size.x = spriteSize2d.x * 1.1f / canvasScale.x;
                    size.y = spriteSize2d.y * 1.1f / canvasScale.y;

                    m_outlineCanvasRect.sizeDelta = size;
                }
            }
            else
            {
                Debug.Log("Warning: no sprite renderer or collider for this gameObject");
            }
        }

        /// <summary>
        /// Adds a BoxCollider when none exists, then resizes it. Setting m_isSet ends
        /// WaitForImageLoading and blocks later image references.
        /// </summary>
        private void ChangeOfImage(Sprite image, SpriteRenderer spriteRenderer)
        {
            spriteRenderer.sprite = image;

            BoxCollider spriteCollider = spriteRenderer.gameObject.GetComponent<BoxCollider>();
            if (!spriteCollider)
            {
                spriteCollider = spriteRenderer.gameObject.AddComponent<BoxCollider>();
            }
            SizeColliderAccordingToSprite(spriteCollider, spriteRenderer);
            m_isSet = true;
        }

        /// <summary>
        /// Gives the icon a 0.05 × 0.05 × 0.02 collider while no sprite is found; an existing
        /// collider is left as is.
        /// </summary>
        private void SetupDefaultBoxCollider(SpriteRenderer spriteRenderer)
        {
            if (spriteRenderer.gameObject.GetComponent<BoxCollider>() != null)
            {
                return;
            }

            var collider             = spriteRenderer.gameObject.AddComponent<BoxCollider>();
            collider.size   = new Vector3(0.05f, 0.05f, 0.02f);
            collider.center = Vector3.zero;
        }

        /// <summary>
        /// The first call creates the item. Later calls refresh it. The lock entries are written
        /// only while each lock is on, and removed once it is released.
        /// </summary>
        public virtual RvDEItem ToItem()
        {
            if (Item == null)
            {
                Item = RvAnnotation3DItem.Create(this, transform.position, m_tmpInputField.text, m_annotationReference);
            }
            else
            {
                Item.SetPosition(transform.position);
                Item.Name = m_tmpInputField.text;
                var alwaysFacePlayer = GetComponentAlwaysFacePlayer();
                if (alwaysFacePlayer.IsLockedInVerticalPosition)
                {
                    // Only the yaw is stored, with two decimals in invariant culture: 90.456
                    // becomes "90.46".
                    var euler                = transform.rotation.eulerAngles.y;
                    Item.setMetadata("lockedVerticality", euler.ToString("F", CultureInfo.InvariantCulture));
                }
                else
                {
                    Item.getMetadataSet().removeMetadata("lockedVerticality");
                }
                if(alwaysFacePlayer.StopFollowUser)
                {
                    var rotation = new SerializableQuaternion(transform.rotation);
                    Item.setMetadata("lockedRotation", rotation.ToString());
                }
                else
                {
                    Item.getMetadataSet().removeMetadata("lockedRotation");
                }

            }
            // Read with GetApplicationMode on every call, unlike the real-time variant used at
            // creation.
            m_appState = (byte) AppState.GetApplicationMode();
            Item.setMetadata("state", m_appState.ToString());
            return Item;
        }
        
        /// <summary>
        /// Stops early when the root is already on the layer, without checking children. Otherwise
        /// every descendant, inactive ones included, is moved.
        /// </summary>
        public static void ChangeLayerAtRuntime(GameObject gameObject, int layerNumber)
        {
            if (gameObject == null)
            {
                return;
            }
            if (gameObject.layer == layerNumber)
            {
                return;
            }

            foreach (var childTransform in gameObject.GetComponentsInChildren<Transform>(true))
            {
                childTransform.gameObject.layer = layerNumber;
            }
        }

        /// <summary>
        /// The session update that follows makes ToItem write or remove "lockedVerticality".
        /// </summary>
        public void ToggleVerticality()
        {
            var script = GetComponentAlwaysFacePlayer();
            script.IsLockedInVerticalPosition = !script.IsLockedInVerticalPosition;
            UpdateMenuButtons();
            TryUpdateSession();

        }

      

        /// <summary>
        /// Zeroes pitch and roll and locks, without refreshing buttons or updating the session.
        /// </summary>
        public void SetLockedVerticality(float angleAroundUpAxis)
        {
            var script = GetComponentAlwaysFacePlayer();
            transform.eulerAngles = new Vector3(0,angleAroundUpAxis,0);
            script.IsLockedInVerticalPosition = true;
        }

        /// <summary>
        /// Locks or frees the verticality; an angle given also sets the yaw, pitch and roll at 0.
        /// </summary>
        public void SetVerticality(bool locked, float? angleAroundUpAxis)
        {
            if (angleAroundUpAxis.HasValue)
            {
                transform.eulerAngles = new Vector3(0, angleAroundUpAxis.Value, 0);
            }
            GetComponentAlwaysFacePlayer().IsLockedInVerticalPosition = locked;
            UpdateMenuButtons();
        }
        
        /// <summary>
        /// When following stops, the next ToItem stores the full rotation as "lockedRotation".
        /// </summary>
        public void ToggleFacingToPlayer()
        {
            var script = GetComponentAlwaysFacePlayer();
            script.StopFollowUser= !script.StopFollowUser;
            UpdateMenuButtons();
            TryUpdateSession();
            
        }
        
        /// <summary>
        /// Like SetLockedVerticality, this refreshes no buttons and sends no session update.
        /// </summary>
        public void SetLockedRotation(Quaternion rotation)
        {
            GetComponentAlwaysFacePlayer().StopFollowUser = true;
            transform.rotation = rotation;
        }
        
        [Obsolete]
        public void SetFacingToPlayer(bool newEnabled, float? forcedEulerAngleY)
        {
            // Passing true returns at once; it never re-enables following.
            if (newEnabled)
            {
                return;
            }
            if (forcedEulerAngleY.HasValue) SetLockedVerticality(forcedEulerAngleY.Value); // without an angle only the facing stops
            GetComponentAlwaysFacePlayer().StopFollowUser =true;
            UpdateMenuButtons();
            // The session is updated only in play mode.
            if (Application.isPlaying)
                TryUpdateSession();
        }

    

        protected virtual void UpdateMenuButtons()
        {
            var script = GetComponentAlwaysFacePlayer();
            m_unlockRotationButton.SetActive(script.StopFollowUser);
            m_lockRotationButton.SetActive(!script.StopFollowUser);
            m_unlockVerticalityButton.SetActive(script.IsLockedInVerticalPosition);
            m_lockVerticalityButton.SetActive(!script.IsLockedInVerticalPosition);
        }

        /// <summary>
        /// Ignored while the bin has flagged it for deletion. Outside VR the text object is
        /// deactivated here and reactivated by EditingModeInitialisation in the same call.
        /// </summary>
        public void Click()
        {
            if (m_defaultSelectionable.MIsDestroyed)
            {
                return;
            }
            if (m_writingMode)
            {
                ClosingEditingMode();
                return;
            }

            if (!VSPlayer.Instance.IsVRMode())
            {
                m_textGameObject.SetActive(false);
            }

            EditingModeInitialisation();
        }

        /// <summary>
        /// Desktop input stays off until ClosingEditingMode turns it back on.
        /// </summary>
        private void EditingModeInitialisation()
        {
            if (!m_textGameObject.activeInHierarchy)
            {
                m_textGameObject.SetActive(true);
            }
            m_writingMode = true;
            m_tmpInputField.interactable = true;
            m_flashingCoroutine        = Flashing();
            m_textBackground.color       = m_standardEditingModeColor;
            StartCoroutine(m_flashingCoroutine);
            InputManager.ActivateAllDesktopInput(false);
        }

        /// <summary>
        /// Closing restores the colors, raises the serializable's event flag, hides empty text and
        /// pushes the text to the session.
        /// </summary>
        public void ClosingEditingMode()
        {
            if (!m_writingMode)
            {
                return;
            }

            m_writingMode = false;
            m_tmpInputField.interactable = false;
            if (m_flashingCoroutine != null)
            {
                StopCoroutine(m_flashingCoroutine);
                m_textBackground.color = m_nonEditingModeColor;
                if (m_icon != null)
                {
                    m_icon.color = m_unlitColor;
                }
                m_isStandardColor = true;
            }

            if (m_serializable)
            {
                m_serializable.RaiseEventMessageFlag();
            }

            if (m_tmpInputField.text == "")
            {
                m_textGameObject.SetActive(false);
            }

            TryUpdateSession();
            InputManager.ActivateAllDesktopInput(true);
        }

        
        /// <summary>
        /// Bypasses the Content history and sends no session update; null or empty text hides the
        /// text object.
        /// </summary>
        public void SetAnnotationText(string newText)
        {
            m_tmpInputField.text = newText;
            m_textGameObject.SetActive(!newText.IsNullOrEmpty());
        }

        [Obsolete]
        private void LayerForNormalMode()
        {
            ChangeLayerAtRuntime(gameObject, m_defaultLayer);
            ChangeLayerAtRuntime(VSPlayer.Instance.leftHand.gameObject, m_defaultLayer); 
            ChangeLayerAtRuntime(VSPlayer.Instance.rightHand.gameObject, m_defaultLayer);
        }

        [Obsolete]
        private void LayerForEditingMode(Keyboard keyboard)
        {
            ChangeLayerAtRuntime(keyboard.gameObject, m_overlayLayer);
            ChangeLayerAtRuntime(gameObject, m_overlayLayer);
            ChangeLayerAtRuntime(VSPlayer.Instance.leftHand.gameObject, m_overlayLayer); 
            ChangeLayerAtRuntime(VSPlayer.Instance.rightHand.gameObject, m_overlayLayer);
        }

        /// <summary>
        /// Loops until stopped, switching the icon color every 0.5 s for a one-second cycle;
        /// m_isStandardColor tracks the phase.
        /// </summary>
        IEnumerator Flashing()
        {
            while (true)
            {
                yield return new WaitForSeconds(.5f);
                if (m_isStandardColor)
                {
                    if (m_icon != null)
                    {
                        m_icon.color = m_litColor;
                    }
                    m_isStandardColor = false;
                }
                else
                {
                    if (m_icon != null)
                    {
                        m_icon.color = m_unlitColor;
                    }
                    m_isStandardColor = true;
                }
            }
        }

        public byte GetAppState()
        {
            return m_appState;
        }

        /// <summary>
        /// Toggles the icon and text colliders; each missing one is logged on its own.
        /// </summary>
        public virtual void SetAllCollidersEnabled(bool val)
        {
            var boxCollider = m_icon.GetComponent<BoxCollider>();
			if (boxCollider) 
			{
			  	boxCollider.enabled = val;
			}
            else
			{
				Debug.LogError("Couldn't find box collider related to the icon of " + m_icon.gameObject.name);
			} 
            var collider = m_tmpInputField.GetComponent<BoxCollider>();
            if (collider)
                collider.enabled = val;
            else
            {
                Debug.LogError("Couldn't find box collider related to the tmp of " + m_tmpInputField.gameObject.name);
            }
        }
        
        /// <summary>
        /// Reacts only while held. The bin's canDelete decides the deletion flag, and leaving the
        /// bin clears it in OnTriggerExit.
        /// </summary>
        public void OnTriggerEnter(Collider other)
        {
            if (!attached) return;

            var binComponent = other.gameObject.GetComponent<BinBehaviour>();
            if (binComponent)
            {
                m_defaultSelectionable.MIsDestroyed = binComponent.canDelete(m_defaultSelectionable);
            }
        }

        public void OnTriggerExit(Collider other)
        {
            var binComponent = other.gameObject.GetComponent<BinBehaviour>();
            if (binComponent && m_defaultSelectionable.MIsDestroyed) {
                m_defaultSelectionable.MIsDestroyed = false;
            }
        }
        

        /// <summary>
        /// A miniature spawns and attaches a copy on grip press, unless its icon is disabled. A
        /// full annotation ignores hovers whose best grab is a pinch.
        /// </summary>
        protected override void HandHoverUpdate(Hand hand)
        {
            if (m_isMiniature)
            {
                if (m_inputManager.GrabGrip.GetStateDown(hand.handType))
                {
                    if (!m_icon.enabled) {
                        return;
                    }
                    var windowToAttach = InstantiateRealTool(hand);
                    hand.AttachObject(windowToAttach, GrabTypes.Grip, attachmentFlags );
                }
            }
            else
            {
                if (hand.GetBestGrabbingType() != GrabTypes.Pinch)
                {
                    base.HandHoverUpdate(hand);
                }
            }
        }

        /// <summary>
        /// In attach-on-click mode, the object stays held until the combined speed reaches 30 or a
        /// new grip starts, so a second grip releases it. For example, 20 linear plus 12 angular
        /// gives 32 and detaches.
        /// </summary>
        protected override void HandAttachedUpdate(Hand hand)
        {
            if(!GlobalManager.Instance.UserManager.IsUsingAttachOnClick)
            {
                base.HandAttachedUpdate(hand);
                return;
            }
            
            
            if (onHeldUpdate != null)
                onHeldUpdate.Invoke(hand);
            
            GrabTypes startingGrabType = hand.GetGrabStarting(GrabTypes.Grip);
            GetReleaseVelocities(hand, out var velocity, out var angularVelocity);
            var speed = velocity.magnitude + angularVelocity.magnitude;
            Debug.Log("Speed of : " + speed);
            if (speed >= 30 || startingGrabType == GrabTypes.Grip)
            {
                hand.DetachObject(gameObject,restoreOriginalParent);
            }

        }

        protected override void OnAttachedToHand(Hand hand)
        {
            base.OnAttachedToHand(hand);
            // Physics runs while held; OnDetachedFromHand makes it kinematic again so it stays
            // where released.
            m_rigidbody.isKinematic = false;
            m_defaultSelectionable.attached = true;
        }

        protected override void OnDetachedFromHand(Hand hand)
        {
            // Sorting reset and session update run before the miniature return, so miniatures do
            // them as well.
            if (m_icon != null)
            {
                m_icon.sortingOrder = 0;
            }
            SetMenuCanvasLayer(0);
            
            TryUpdateSession();

            if (m_isMiniature)
            {
                return;
            }

            base.OnDetachedFromHand(hand);
            m_rigidbody.isKinematic = true;
            m_defaultSelectionable.attached = false;

        }

        /// <summary>
        /// Non-learning annotations send REMOVE when flagged destroyed and UPDATE otherwise.
        /// Destroyed ones leave the annotation list even when created during learning.
        /// </summary>
        public virtual void TryUpdateSession()
        {
            if (!(m_serializable && m_serializable.WasCreatedDuringLearning))
            {
                GlobalManager.Instance.SessionManager.OnEditableUpdate(ToItem() as RvAnnotation3DItem, m_defaultSelectionable.IsDestroyed() ? SessionManager.ActionType.REMOVE : SessionManager.ActionType.UPDATE);
            }

            if (m_defaultSelectionable.IsDestroyed())
            {
                RemoveFromAnnotationList();
            }
        }

        protected virtual void RemoveFromAnnotationList()
        {
            GlobalManager.Instance.SessionManager.RemoveAnnotation(this);
        }
        
        /// <summary>
        /// The session removal comes first because it calls ToItem on the still-existing object.
        /// </summary>
        public void DestroyAndRemoveFromSessionManager(bool saveSession = true)
        {
            RemoveFromSessionManager(saveSession);
            GameObjectUtil.Destroy(gameObject);
        }

        /// <summary>
        /// Removal from the annotation list happens even when there is no session manager.
        /// </summary>
        public virtual void RemoveFromSessionManager(bool saveSession = true)
        {
            var session = GlobalManager.Instance.SessionManager;
            if (session)
            {
                session.OnEditableUpdate(ToItem() as RvAnnotation3DItem, SessionManager.ActionType.REMOVE, saveSession);
            }
            RemoveFromAnnotationList();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Caches the component on first use; when it is missing, it logs an error and returns
        /// null.
        /// </summary>
        private AlwaysFacePlayer GetComponentAlwaysFacePlayer()
        {
            if (m_alwaysFacePlayer == null)
            {
                m_alwaysFacePlayer = GetComponent<AlwaysFacePlayer>();
            }
            
            if (m_alwaysFacePlayer == null)
            {
                Debug.LogError("GetComponentAlwaysFacePlayer : The annotation doesnt contains a component  AlwaysFacePlayer ");
            }

            return m_alwaysFacePlayer;
        }

        public GameObject GetBackgroundImage()
        {
            return m_backgroundImage;
        }
        
        private static readonly System.Text.RegularExpressions.Regex tmpParseOut = new System.Text.RegularExpressions.Regex("image_(\\d+).jpg");
        
        
        /// <summary>
        /// "arrow" gives Application and "arrow"; "2::arrow" gives folder 2 and "arrow"; "x::arrow"
        /// falls back to Application and "arrow" with a warning.
        /// </summary>
        private void ParseImageReference()
        {
           if (!m_annotationReference.Contains(SEPARATOR))
           {
               m_annotationName = m_annotationReference;
               m_imageFolderRef = AnnotationImages.ImageFolder.Application;
               DebugUtil.Log(LogType.Warning, "[ANNOTATION] Image reference is not as expected :: " + m_annotationReference + ". Trying to process " + m_annotationReference + " as name of image in the application's folder." );
               return;
           }

           var tab = m_annotationReference.Split(SEPARATOR);
           if (tab.Length == 1)
           {
               if (int.TryParse(tab[0],out int indexValue))
               {
                   m_annotationName = "";
                   m_imageFolderRef = (AnnotationImages.ImageFolder)indexValue;
                   DebugUtil.Log(LogType.Error, "[ANNOTATION] Image reference is not as expected :: " + m_annotationReference + ". No name read. Can't find image");
                   return;
               }
               m_annotationName = tab[0];
               m_imageFolderRef = AnnotationImages.ImageFolder.Application;
               DebugUtil.Log(LogType.Warning, "[ANNOTATION] Image reference is not as expected :: " + m_annotationReference + ". Trying to process " + m_annotationName + " as name of image in the application's folder." );
               return;
           }
           if (int.TryParse(tab[0], out int type))
           {
               m_imageFolderRef = (AnnotationImages.ImageFolder)type;
               m_annotationName = tab[1];
               return;
           }
           
           m_imageFolderRef = AnnotationImages.ImageFolder.Application;
           m_annotationName = tab[1];
           
           DebugUtil.Log(LogType.Warning, "[ANNOTATION] Image reference is not as expected :: " + m_annotationReference + ". '"+tab[0]+"' should be an integer but couldn't parse it. Trying to process " + m_annotationName + " as name of image in the application's folder." );
        }
        
        /// <summary>
        /// Example: folder value 2 and name "arrow" give "2::arrow".
        /// </summary>
        protected void CreateAnnotationReference()
        {
            m_annotationReference = (int)m_imageFolderRef + SEPARATOR + m_annotationName;
        }

        /// <summary>
        /// When a learning step is given, its images are searched by name and the folder is
        /// ignored. A missing sprite leaves a default collider; a missing renderer changes nothing;
        /// both return false.
        /// </summary>
        protected virtual    bool TrySettingSpriteByName(string annotationName, AnnotationImages.ImageFolder folder, SpriteRenderer spriteRenderer, LearningStep learningStep = null)
        {
            var image = learningStep != null ? learningStep.GetImage(annotationName) :AnnotationImages.GetByNameAndFolder(annotationName, folder);
            
            if (!image)
            {
                SetupDefaultBoxCollider(spriteRenderer);
                return (false);
            }

            if (!spriteRenderer)
            {
                return (false);
            }

            ChangeOfImage(image, spriteRenderer);
            return (true);
        }

        /// <summary>
        /// Retries once per frame end. At the time limit it sets m_isSet without a sprite, which
        /// also stops later image references from being applied.
        /// </summary>
        private IEnumerator WaitForImageLoading(string imageName, AnnotationImages.ImageFolder folder, SpriteRenderer  spriteRenderer, LearningStep learningStep = null)
        {
            float      currentTime = 0f;
            while (!m_isSet)
            {
                TrySettingSpriteByName(imageName, folder, spriteRenderer, learningStep);
                yield return (new WaitForEndOfFrame());
                currentTime += Time.deltaTime;
                if (currentTime > MAX_WAITING_TIME_FOR_LOADING)
                {
                    DebugUtil.Log(LogType.Error, "[ANNOTATION] Exceeded time for images loading. Can't get image.");
                    m_isSet = true;
                }
            }
            yield break;
        }

        /// <summary>
        /// The reference string is not rebuilt here; that happens on the next
        /// ImageReferenceProperty read or CreateAnnotationReference call.
        /// </summary>
        protected void ChangeFolder(AnnotationImages.ImageFolder newFolder)
        {
            m_imageFolderRef = newFolder;
        }

        /// <summary>
        /// Hovering forces the outline visible, even where SetUserOutline hid it.
        /// </summary>
        public void OnRaycastHoverBegin(HandRaycastForUI.RaycastStruct rayStr)
        {
            if (!m_hoveredOutlineBehaviour)
            {
                return;
            }
            
            if (!m_outlineCanvasRect.gameObject.activeSelf)
            {
                m_outlineCanvasRect.gameObject.SetActive(true);
            }
            
            m_hoveredOutlineBehaviour.enabled = true;
        }

        public void OnRaycastHoverClick(HandRaycastForUI.RaycastStruct rayStr)
        {
            
        }

        public void OnRaycastHoverUpdate(HandRaycastForUI.RaycastStruct rayStr)
        {
            
        }

        /// <summary>
        /// Reapplies the room and learning rules, which can hide the outline again.
        /// </summary>
        public void OnRaycastHoverEnd()
        {
            if (!m_hoveredOutlineBehaviour)
            {
                return;
            }
            m_hoveredOutlineBehaviour.enabled = false;
            SetUserOutline();
        }

        /// <summary>
        /// Lets other code build or split references with the same separator.
        /// </summary>
        public static string GetSeparator()
        {
            return SEPARATOR;
        }
    }
}
