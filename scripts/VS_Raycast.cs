/*
 * Casts a ray each frame from this transform along m_rayDirection against the hit layers. It draws
 * the ray as a thin cube stretched to the hit or to the maximum length, and places a contact
 * sphere at that distance. previousContact tracks the hovered collider to raise PointerOut,
 * PointerIn and PointerUpdate. The Grab action, read for this pose's input source, raises
 * PointerPress, PointerClick and PointerRelease. Subclasses can override hooks called while grab
 * is held or when nothing fired in a frame. Start builds the holder and pointer that Update relies
 * on.
 */
using Script;
using UnityEngine;
using Valve.VR;

public class VS_Raycast : MonoBehaviour
{
    public SteamVR_Behaviour_Pose pose;
    /// <summary>
    /// Cross-section of the beam; the held beam and the contact sphere are sized from it.
    /// </summary>
    public float thickness = 0.002f;
    public float m_maxRaylength = 20f;
    public Color color;
    public Color clickColor = Color.green;
    public GameObject holder;
    public GameObject pointer;
    /// <summary>
    /// Local direction; zero counts as unset and Awake replaces it with +X.
    /// </summary>
    public Vector3 m_rayDirection = Vector3.zero;
    private Material m_pointerMaterial;
    public bool addRigidBody = false;
    public Transform reference;
    public LayerMask m_raycastHitLayer;
    public bool isContactSphereTrigger;

    [SerializeField] private InputManager m_inputManager;
    [SerializeField] private GameObject m_contactSphere;
    /// <summary>
    /// Stretch of the contact sphere along its local x relative to its other axes.
    /// </summary>
    [SerializeField] private float m_sphereSizeRatio = 2f;

    public event PointerEventHandler PointerIn;
    public event PointerEventHandler PointerOut;
    public event PointerEventHandler PointerUpdate;
    public event PointerEventHandler PointerClick;
    public event PointerEventHandler PointerPress;
    public event PointerEventHandler PointerRelease;
    /// <summary>
    /// Transform hovered last frame; null when nothing is hovered.
    /// </summary>
    protected Transform previousContact;
    private Material m_sphereMat;

    protected virtual void Awake()
    {
        m_inputManager = FindObjectOfType<InputManager>();
        if (m_rayDirection == Vector3.zero)
        {
            m_rayDirection = Vector3.right;
        }
    }

    // Start is called before the first frame update
    protected virtual void Start()
    {
        if (pose == null)
        {
            pose = this.GetComponent<SteamVR_Behaviour_Pose>();
        }
        if (pose == null)
        {
            Debug.LogError("No SteamVR_Behaviour_Pose component found on this object");
        }
        holder = new GameObject("Pointer Holder");
        holder.transform.parent = this.transform;
        holder.transform.localPosition = Vector3.zero;
        // Rotates the holder so its local +Z points along the ray; the pointer and sphere are then
        // placed along that local Z.
        holder.transform.rotation = Quaternion.LookRotation(transform.TransformDirection(m_rayDirection));

        pointer = GameObject.CreatePrimitive(PrimitiveType.Cube);
        pointer.transform.parent = holder.transform;
        // Until the first Update resizes it, the cube is 100 long and centred at 50, so it spans 0
        // to 100 in front of the holder.
        pointer.transform.localScale = new Vector3(thickness, thickness, 100f);
        pointer.transform.localPosition = new Vector3(0f, 0f, 50f);
        pointer.transform.localRotation = Quaternion.identity;
        BoxCollider collider = pointer.GetComponent<BoxCollider>();
        // With a rigidbody the cube's collider becomes a kinematic trigger; otherwise the collider
        // is destroyed and the beam has no collider.
        if (addRigidBody)
        {
            if (collider)
            {
                collider.isTrigger = true;
            }
            Rigidbody rigidBody = pointer.AddComponent<Rigidbody>();
            rigidBody.isKinematic = true;
        }
        else
        {
            if (collider)
            {
                Destroy(collider);
            }
        }
        // A material of its own, so colour changes in Update affect only this beam.
        m_pointerMaterial = new Material(Shader.Find("Unlit/Color"));
        m_pointerMaterial.SetColor("_Color", color);
        pointer.GetComponent<MeshRenderer>().material = m_pointerMaterial;
    }

    protected virtual void OnPointerIn(PointerEventArgs e)
    {
        // Raised only when at least one handler is subscribed.
        if (PointerIn != null)
            PointerIn(this, e);
    }

    protected virtual void OnPointerUpdate(PointerEventArgs e)
    {
        if (PointerUpdate != null)
            PointerUpdate(this, e);
    }

    protected virtual void OnPointerClick(PointerEventArgs e)
    {
        if (PointerClick != null)
            PointerClick(this, e);
    }

    protected virtual void OnPointerPress(PointerEventArgs e)
    {
        if (PointerPress != null)
            PointerPress(this, e);
    }

    protected virtual void OnPointerRelease(PointerEventArgs e)
    {
        if (PointerRelease != null)
            PointerRelease(this, e);
    }

    protected virtual void OnPointerOut(PointerEventArgs e)
    {
        if (PointerOut != null)
            PointerOut(this, e);
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        Ray destRay = new Ray(transform.position, transform.TransformDirection(m_rayDirection));
        RaycastHit hit;

        bool _hit = Physics.Raycast(destRay, out hit, m_maxRaylength, (int)m_raycastHitLayer);
        bool isRayHit = false;
        // Remove old contact as hovering
        if (previousContact)
        {
            // Raises PointerOut when the old contact is no longer hit, whether nothing was hit or
            // a different collider was.
            if (!hit.collider || (hit.collider && previousContact != hit.collider.transform))
            {
                PointerEventArgs pointerEventArgs = new PointerEventArgs();
                pointerEventArgs.fromInputSource = pose.inputSource;
                pointerEventArgs.distance = 0f;
                pointerEventArgs.flags = 0;
                pointerEventArgs.target = previousContact;
                OnPointerOut(pointerEventArgs);
                previousContact = null;
                isRayHit = true;
            }
        }
        // New contact as hovering
        if (_hit && previousContact != hit.collider.transform)
        {
            // The sphere is created on the first contact only, with its collider removed. Its
            // renderer's material is the one recoloured later.
            if (!m_contactSphere)
            {
                m_contactSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                Destroy(m_contactSphere.GetComponent<Collider>());
                
                m_sphereMat = m_contactSphere.GetComponent<Renderer>().material;
                m_sphereMat.color = clickColor;
            }
            if (holder)
            {
                m_contactSphere.transform.SetParent(holder.transform, false);                
            }
            // With thickness 0.002 and ratio 2, c is 0.004 and the sphere is 0.008 by 0.004 by
            // 0.004.
            float c = 2f * this.thickness;
            m_contactSphere.transform.localScale = new Vector3(this.m_sphereSizeRatio * c, c, c);
            
            PointerEventArgs args = new PointerEventArgs();
            args.fromInputSource = pose.inputSource;
            // PointerIn carries the hit distance, while PointerUpdate below reports 0.
            args.distance = hit.distance;
            args.flags = 0;
            args.target = hit.collider.transform;
            // ClosestPointOnBounds returns the hit point unchanged when it lies inside the
            // collider's bounding box.
            args.hitPoint = hit.collider.ClosestPointOnBounds(hit.point);
            args.hitTexCoord = hit.textureCoord;
            OnPointerIn(args);
            previousContact = hit.collider.transform;
            isRayHit = true;
        }
        // Hovering, Update
        if (_hit && previousContact == hit.collider.transform)
        {
            // previousContact was just set above, so a new contact gets PointerIn and
            // PointerUpdate in the same frame.
            PointerEventArgs args = new PointerEventArgs();
            args.fromInputSource = pose.inputSource;
            args.distance = 0f;
            args.flags = 0;
            args.target = previousContact;
            args.hitPoint = hit.collider.ClosestPointOnBounds(hit.point);
            args.hitTexCoord = hit.textureCoord;
            OnPointerUpdate(args);
            isRayHit = true;
        }
        if (!_hit)
        {
            // Clears the contact even when the PointerOut branch did not run.
            previousContact = null;
        }

        // default distance
        float contactDistance = m_maxRaylength;
        // Without a hit, the beam and sphere extend to the full maximum length.
        if (_hit && hit.distance < m_maxRaylength)
        {
            contactDistance = hit.distance;
        }
        if(m_contactSphere){
            // Along the holder's forward, which is the ray direction.
            m_contactSphere.transform.localPosition = Vector3.forward * contactDistance;
            if (m_sphereMat)
            {
                m_sphereMat.color = clickColor;
            }
        }

        // stateDown covers any device. The press counts for this pointer only if the device is
        // this pose's source, or, in power-wall mode, the active hand. Without a hit, the press is
        // still raised with a null target and a distance of 0.
        if (m_inputManager.Grab.stateDown)
        {
            bool isRightInputEngaged = false;
            if (InputManager.IsPowerWallMode())
            {
                isRightInputEngaged = InputManager.GetActiveHandPowerWall().handType == pose.inputSource;
            }
            else
            {
                isRightInputEngaged = m_inputManager.Grab.activeDevice == pose.inputSource;
            }
            if (isRightInputEngaged)
            {
                PointerEventArgs args = new PointerEventArgs();
                args.fromInputSource = pose.inputSource;
                args.flags = 0;
                if (_hit)
                {
                    args.distance = hit.distance;
                    args.target = hit.collider.transform;
                    args.hitPoint = hit.collider.ClosestPointOnBounds(hit.point);
                    args.hitTexCoord = hit.textureCoord;
                }
                OnPointerPress(args);
                isRayHit = true;
            }
        }
        // Needs both a hit and a grab down on this source. It fires in the same frame as
        // PointerPress.
        if (_hit && m_inputManager.Grab.GetStateDown(pose.inputSource))
        {
            PointerEventArgs args = new PointerEventArgs();
            args.fromInputSource = pose.inputSource;
            args.distance = hit.distance;
            args.flags = 0;
            args.target = hit.collider.transform;
            args.hitPoint = hit.collider.ClosestPointOnBounds(hit.point);
            args.hitTexCoord = hit.textureCoord;
            OnPointerClick(args);
            isRayHit = true;
        }
        // Can be used to detect when you release after a long press
        if (_hit && m_inputManager.Grab.GetStateUp(pose.inputSource))
        {
            PointerEventArgs args = new PointerEventArgs();
            args.fromInputSource = pose.inputSource;
            args.distance = hit.distance;
            args.flags = 0;
            args.target = hit.collider.transform;
            args.hitPoint = hit.collider.ClosestPointOnBounds(hit.point);
            args.hitTexCoord = hit.textureCoord;
            OnPointerRelease(args);
            isRayHit = true;
        }

        // While grab is held, the beam is five times thicker and uses clickColor.
        if (m_inputManager.Grab != null && m_inputManager.Grab.GetState(pose.inputSource))
        {
            pointer.transform.localScale = new Vector3(thickness * 5, thickness * 5, contactDistance);
            m_pointerMaterial.color = clickColor;
            OnPointerStayPressed();
            isRayHit = true;
        }
        else
        {
            pointer.transform.localScale = new Vector3(thickness, thickness, contactDistance);
            m_pointerMaterial.color = color;
        }
        // Centring at half the length makes the cube span from the origin to the contact: a
        // distance of 3 gives a centre at 1.5.
        pointer.transform.localPosition = new Vector3(0f, 0f, contactDistance / 2f);

        // Runs only in frames where no event fired and grab was not held.
        if (!isRayHit)
            OnPointerUpdateWithoutCollision();
    }

    protected virtual void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawRay(transform.position, transform.TransformDirection(m_rayDirection));

        Gizmos.color = Color.magenta;
        if (pointer)
        {
            Gizmos.DrawRay(pointer.transform.position, pointer.transform.forward);
        }
            
    }

    protected virtual void OnPointerUpdateWithoutCollision() { }

    protected virtual void OnPointerStayPressed() { }

    protected virtual void OnEnable()
    {
        // The holder is created in Start, so an OnEnable that runs before Start has nothing to
        // show.
        if (holder)
        {
            holder.SetActive(true);
        }
    }

    protected virtual void OnDisable()
    {
        if (holder)
        {
            holder.SetActive(false);
        }
    }
}
