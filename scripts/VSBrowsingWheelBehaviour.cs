/*
 * Lays out a ring of label buttons and grab handles around a pivot, and scrolls an item list
 * through those buttons as the wheel turns. Init builds the buttons and handles once.
 * IntialisationOfTheWheel, reached through InitWheelList and the chain helpers, assigns a list,
 * resets a window of item indices and links each button to an item. Each Update, a button that
 * passes beyond the start or end angle is moved to the other end of the ring and the window slides
 * by one item. Wheels are chained through m_next and m_previous: selecting a group pushes its
 * children into the next wheel or, on the last wheel, shifts lists toward previous wheels, while
 * handles turn the wheel through isDragged and rotateIfItCan.
 */
using System.Collections.Generic;
using Valve.VR.InteractionSystem;
using Math = System.Math;
using TMPro;
using UnityEngine;

public class VSBrowsingWheelBehaviour : MonoBehaviour
{
    /// <summary>
    /// Shared fallback list handed to the next wheel when InitWheelListAndDescendants has no
    /// selected group, so that wheel is emptied rather than given null.
    /// </summary>
    private static readonly List<IVSBrowsingElement> EMPTY_LIST = new List<IVSBrowsingElement>();

    [Header("General")]
    public GameObject   centerOfRotation;
    /// <summary>
    /// The list currently shown; assigned by reference in IntialisationOfTheWheel and indexed
    /// through the head/queue window below.
    /// </summary>
    public List<IVSBrowsingElement> m_itemList { get; private set; } = new List<IVSBrowsingElement>();
    /// <summary>
    /// Buttons in their current ring order; the Update recycling moves entries between front and
    /// back, so index 0 is whichever button now sits at the start-angle end.
    /// </summary>
    public List<GameObject>  m_labelButtonList  = new List<GameObject>();
    public VSBrowsingWheelManager   m_wheelManager;
    public float                    m_radius = 1.5f;

    public enum RotationDirection
    {
        Rotation_UPToDown = 0,
        Rotation_DownToUP,
    }
    
    /// <summary>
    /// When true, ResetWheel and Update keep the hinge limits switched off.
    /// </summary>
    [SerializeField] private bool m_debugDontUseLimits = true;
    /// <summary>
    /// UPToDown reverses the button list after creation, so item order runs the other way round the
    /// ring.
    /// </summary>
    public RotationDirection    m_rotationDirect = RotationDirection.Rotation_DownToUP;
    /// <summary>
    /// Read in ResetWheel: true puts item 0 on the middle button; false centres the list only when
    /// it is shorter than the button count.
    /// </summary>
    public bool                 m_bAlwaysCenteredFirstLabel = true;
    /// <summary>
    /// Labels are placed from this angle down to endAngleInDegreeForLabel in degreeStepInDegree
    /// steps; with 180, -180 and 20 that gives 19 buttons. The same two angles become the hinge
    /// limits and the thresholds for recycling buttons.
    /// </summary>
    public int                  startAngleInDegree = 180;
    public int                  endAngleInDegreeForLabel = -180;  
    public int                  degreeStepInDegree = 20;
    /// <summary>
    ///  Child wheel
    /// </summary>
    private VSBrowsingWheelBehaviour m_previous;
    /// <summary>
    /// Parent wheel
    /// </summary>
    private VSBrowsingWheelBehaviour m_next;

    /// <summary>
    /// Links both directions; a previously linked next wheel keeps its old m_previous.
    /// </summary>
    public void SetNext(VSBrowsingWheelBehaviour next)
    {
        m_next = next;
        if (next) next.m_previous = this;
    }

    [Header("Labels")]
    public GameObject           m_LabelButtonModel;

    [Header("Handles")]
    public GameObject           m_HandleModel;
    public List<GameObject>     m_handleList    = new List<GameObject>();
    public enum handlePositionEnum
    {
        LEFT = 0,
        RIGHT
    }
    /// <summary>
    /// LEFT mirrors the lateral handle offset computed in Init.
    /// </summary>
    public handlePositionEnum   m_handlePosition = handlePositionEnum.RIGHT;
    public float                handleDistance              = 0.25f;
    /// <summary>
    /// A handle is placed for every angle from start to end inclusive; with both at 180, exactly
    /// one handle is made.
    /// </summary>
    public int                  startAngleInDegreeForHandle = 180;
    public int                  endAngleInDegreeForHandle   = 180;
    public int                  handleDegreeStepInDegree    = 20;

    /// <summary>
    /// Parent of every label button; recycling copies localPosition between buttons, which relies
    /// on them sharing this parent.
    /// </summary>
    [SerializeField]
    private GameObject          m_virtualCenter;


    // Material 
    private Material m_unselectChildMaterial;

    /// <summary>
    /// Loaded in Awake; parent variants are used for labels whose item is a group, child variants
    /// for the rest.
    /// </summary>
    private Material m_selectChildMaterial;
    private Material m_unselectParentMaterial;

    private Material m_selectParentMaterial;
    // ~Material

    public WheelLabelBehaviour Selected { get; private set; }
    /// <summary>
    /// Null when nothing is selected.
    /// </summary>
    public IVSBrowsingElement SelectedItem => Selected?.Item;

    /// <summary>
    /// Window of item indices: head is the item on button 0, queue the item on the last button.
    /// Either may fall outside the list, and buttons mapped there are hidden.
    /// </summary>
    private int m_headOnItemList = 0;
    private int m_QueueOnItemList = 0;

    /// <summary>
    /// Set by Init and used as the manager's slot key when the wheel is replaced.
    /// </summary>
    public int wheelId = -1;
    /// <summary>
    /// The handle that owns the drag; isDragged ignores other handles until release clears it.
    /// </summary>
    private WheelHandleBehaviour m_draggingHandle;
    private Hand m_draggingHand;
    private bool m_initializationDone = false;
    /// <summary>
    /// Consulted by rotateIfItCan; ResetWheel sets both to true.
    /// </summary>
    private bool m_allowRotationPositif = true;
    private bool m_allowRotationNegatif = true;

    private Quaternion m_rotationSaved;
    /// <summary>
    /// Pivot angle from the previous Update, used to tell which way the wheel is turning.
    /// </summary>
    private float m_lastWheelRotation = 0f;
    /// <summary>
    /// Tracked by linkLabelWithItem and IntialisationOfTheWheel, and read in Update to see whether
    /// the list's first and last items are shown.
    /// </summary>
    private GameObject m_FirstLabel;
    private GameObject m_LastLabel;

    /// <summary>
    /// Slides the window one item toward the start. labelCount is half the buttons rounded up; with
    /// 19 buttons and 20 items it is 10, so the move happens only while the queue index is above
    /// 10. Returns whether the window moved.
    /// </summary>
    public bool MoveWindowBackward()
    {
        int labelCount = (int)Math.Ceiling(m_labelButtonList.Count / 2.0f);
        int TruelabelCount = Math.Min(m_itemList.Count, labelCount);

        if (m_QueueOnItemList > TruelabelCount)
        {
            m_headOnItemList--;
            m_QueueOnItemList--;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Slides the window one item toward the end while head is below items - 1 - TruelabelCount;
    /// with 19 buttons and 20 items that means head &lt; 9, so from the centred start of -9 it can
    /// advance 18 times.
    /// </summary>
    public bool MoveWindowForward()
    {
        int labelCount = (int)Math.Ceiling(m_labelButtonList.Count / 2.0f);
        int TruelabelCount = Math.Min(m_itemList.Count, labelCount);

        if (m_headOnItemList < m_itemList.Count - 1 - TruelabelCount)
        {
            m_QueueOnItemList++;
            m_headOnItemList++;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Keeps the starting rotation and loads the four label materials by resource name.
    /// </summary>
    private void Awake()
    {
        m_rotationSaved = transform.rotation;
        m_unselectChildMaterial = (Material)Resources.Load("Roue_platine_enfant");
        m_selectChildMaterial = (Material)Resources.Load("Roue_platine_enfant_Selected");
        m_unselectParentMaterial = (Material)Resources.Load("Roue_platine_parent");
        m_selectParentMaterial = (Material)Resources.Load("Roue_platine_parent_Selected");
    }

    /// <summary>
    /// Builds the ring once and stores index as wheelId. A start angle below the end angle is
    /// rejected, because the downward label loop would create nothing.
    /// </summary>
    public void Init(int index)
    {
        if (startAngleInDegree < endAngleInDegreeForLabel)
        {
            Debug.LogError("Entry Error");
            return;
        }

        wheelId = index;

        // Initialize Label on wheel
        Vector3 firstLabelPosition = centerOfRotation.transform.forward * m_radius;

        Vector3 m_wheelPos = transform.position;

        Vector3 vector_firstLabelPosition = firstLabelPosition;
        // Handles sit beside the label positions, offset sideways along the pivot's right axis by
        // handleDistance.
        Vector3 handlePosition = centerOfRotation.transform.right * handleDistance;
        if (m_handlePosition == handlePositionEnum.LEFT)
            handlePosition = -handlePosition;

        Vector3 firstHandlePosition = vector_firstLabelPosition + handlePosition;

        // Buttons must exist before any list is assigned, since IntialisationOfTheWheel and Update
        // index m_labelButtonList.
        CreationOfLabels(firstLabelPosition, m_wheelPos);
        CreationOfHandles(m_wheelPos, firstHandlePosition, handlePosition);
    }

    /// <summary>
    /// Each handle starts at the first label position plus the lateral shift and is swung about the
    /// wheel's right axis by its angle. It is then turned so that its up axis points toward the
    /// wheel centre shifted by the same lateral amount.
    /// </summary>
    private void CreationOfHandles(Vector3 m_wheelPos, Vector3 firstHandlePosition, Vector3 lateralPositionShift)
    {
        for (int i = startAngleInDegreeForHandle; i <= endAngleInDegreeForHandle; i += handleDegreeStepInDegree)
        {

            GameObject handleTMP = Instantiate(m_HandleModel, m_wheelPos + firstHandlePosition, Quaternion.LookRotation(transform.up, transform.forward));
            handleTMP.transform.RotateAround(transform.position, transform.right, i);

            Vector3 v = handleTMP.transform.position - (transform.position + lateralPositionShift);
            handleTMP.transform.up = -v;
            handleTMP.transform.up.Normalize();

            handleTMP.transform.parent = transform;

            // The FixedJoint ties each handle to the pivot's Rigidbody, so centerOfRotation needs
            // a Rigidbody.
            var joint = handleTMP.AddComponent<FixedJoint>();
            joint.connectedBody = centerOfRotation.GetComponent<Rigidbody>();
            joint.enablePreprocessing = false;
            m_handleList.Add(handleTMP);

        }

        // Reversal puts the handle created last at index 0.
        m_handleList.Reverse();
    }

    /// <summary>
    /// Each button is created at the first label position and swung by -i about the wheel's right
    /// axis; the defaults give 19 buttons at 20-degree spacing. A button's name is its creation
    /// index.
    /// </summary>
    private void CreationOfLabels(Vector3 firstLabelPosition, Vector3 m_wheelPos)
    {
        for (int i = startAngleInDegree; i >= endAngleInDegreeForLabel; i -= degreeStepInDegree)
        {
            GameObject buttonTMP = Instantiate(m_LabelButtonModel, m_wheelPos + firstLabelPosition, Quaternion.LookRotation(transform.up, transform.forward));
            buttonTMP.transform.RotateAround(m_wheelPos, transform.right, -i);

            var label = buttonTMP.GetComponent<WheelLabelBehaviour>();
            // Back-references let the label report clicks to this wheel and to the manager.
            label.m_wheel = this;
            label.m_wheelManager = m_wheelManager;
            label.m_initialPosition = buttonTMP.transform.position;

            buttonTMP.GetComponent<AlwaysFaceObject>().m_target = this.gameObject;
            Vector3 up = transform.position + buttonTMP.transform.position;
            up.Normalize();
            buttonTMP.transform.up = -up;
            buttonTMP.transform.parent = m_virtualCenter.transform;
            buttonTMP.name = m_labelButtonList.Count.ToString();
            buttonTMP.SetActive(true);
            m_labelButtonList.Add(buttonTMP);
        }

        if (m_rotationDirect.Equals(RotationDirection.Rotation_UPToDown))
        {
            m_labelButtonList.Reverse();
        }
    }

    /// <summary>
    /// Passing null only unselects. A group item loads its children into the next wheel if there is
    /// one; otherwise this wheel loads them while current lists move back through previous wheels,
    /// and the early return leaves Selected to that reload, which picks the new first item. A
    /// non-group item is handed to the manager.
    /// </summary>
    public void SelectedLabel(GameObject labelSelected)
    {
        // The previous label's material is chosen by its item type, so a group label gets the
        // parent material back.
        if (Selected)
            Selected.gameObject.GetComponent<MeshRenderer>().material = Selected.Item is IVSBrowsingGroup ? m_unselectParentMaterial : m_unselectChildMaterial;

        WheelLabelBehaviour theLabel = null;
        if (labelSelected)
        {
            theLabel = labelSelected.GetComponent<WheelLabelBehaviour>();
            theLabel.gameObject.GetComponent<MeshRenderer>().material = theLabel.Item is IVSBrowsingGroup ? m_selectParentMaterial : m_selectChildMaterial;

            var element = theLabel.Item;

            if (element is IVSBrowsingGroup group)
            {
                // Root will have a direct descendants
                if (m_next == null)
                {
                    InitWheelListAndAscendants(group.Children, theLabel.Item);
                    return;
                }
                m_next.InitWheelListAndDescendants(group.Children, null);
            }
            else if(element != null)
                m_wheelManager.processNewItemSelected(labelSelected);
        }

        Selected = theLabel;
    }

    /// <summary>
    /// Loads this wheel, then gives the next wheel the selected group's children or, with no
    /// selection, the shared empty list. This runs after IntialisationOfTheWheel's own step 4, so
    /// it overrides whatever that step put into the next wheel.
    /// </summary>
    public void InitWheelListAndDescendants(List<IVSBrowsingElement> list, IVSBrowsingGroup elementSelected)
    {
        InitWheelList(list, elementSelected);

        var children = (elementSelected?.Children) ?? EMPTY_LIST;
        m_next?.InitWheelListAndDescendants(children, null);
    }

    /// <summary>
    /// Each previous wheel first receives this wheel's current list, recursively up the chain,
    /// before this wheel takes the new one. The order matters because m_itemList is read before
    /// InitWheelList replaces it.
    /// </summary>
    public void InitWheelListAndAscendants(List<IVSBrowsingElement> list, IVSBrowsingElement elementSelected)
    {
        List<IVSBrowsingElement> children = m_itemList;
        m_previous?.InitWheelListAndAscendants(children, elementSelected);

        InitWheelList(list, null);
    }

    /// <summary>
    /// Swaps this wheel for a fresh one from the manager under the same wheelId: relinks both
    /// neighbours, loads the list, registers the replacement and destroys this object.
    /// </summary>
    private VSBrowsingWheelBehaviour CreateAndReplaceWheel(List<IVSBrowsingElement> list, IVSBrowsingElement elementSelected)
    {
        VSBrowsingWheelBehaviour newWheel = m_wheelManager.createWheel(wheelId);
		if(m_previous)
			m_previous.SetNext(newWheel);
        newWheel.SetNext(m_next);
        newWheel.InitWheelList(list, elementSelected);
        m_wheelManager.Replace(wheelId, newWheel);

        Destroy(gameObject);
        return newWheel;
    }

    /// <summary>
    /// Mirror of InitWheelListAndAscendants toward m_next: the next wheel takes this wheel's
    /// current list and selection before this one loads the new list, so every wheel down the chain
    /// moves one step.
    /// </summary>
    public void ShiftWheelListAndAscendants(List<IVSBrowsingElement> list, IVSBrowsingElement elementSelected)
    {
        if (m_next)
            m_next.ShiftWheelListAndAscendants(m_itemList, SelectedItem);

        InitWheelList(list, elementSelected);
    }

    /// <summary>
    /// Resets this wheel and only the immediate next one.
    /// </summary>
    public void ResettWheelListAndAscendants()
    {
        ResetWheel();
        if (m_next)
            m_next.ResetWheel();
    }

    /// <summary>
    /// Hides and blanks every button, rebuilds the index window, unselects and reapplies the hinge
    /// limits. m_initializationDone stays false until a list is loaded. Returns the button count.
    /// </summary>
    public int ResetWheel()
    {
        m_initializationDone = false;

        foreach (var labelBtn in m_labelButtonList)
        {
			labelBtn.GetComponent<WheelLabelBehaviour>().m_labelName.SetText("", true);
            labelBtn.SetActive(false);
        }

        int labelCount = m_labelButtonList.Count;

        // Get the Count of Missing Elements to display all Label
        int difCount = m_labelButtonList.Count - m_itemList.Count;
        m_allowRotationPositif = true;
        m_allowRotationNegatif = true;
        
        if (m_bAlwaysCenteredFirstLabel)
        {
            // Centred case with 19 buttons: head = -9, so item 0 lands on button 9, the middle
            // one.
            m_headOnItemList = -labelCount / 2;
        }
        else
        { 
            // Non-centred case: with 19 buttons and 5 items, difCount is 14 and head is -7,
            // putting the items on buttons 7 to 11. Lists at least as long as the button count
            // start at item 0.
            m_headOnItemList = difCount < 0 ? 0 : -difCount /2 ;
        }
        // Queue is the item on the last button; head -9 with 19 buttons gives 9.
        m_QueueOnItemList = m_headOnItemList + labelCount - 1;

        SelectedLabel(null);

        var joint = centerOfRotation.GetComponent<HingeJoint>();
        // The limits span endAngleInDegreeForLabel to startAngleInDegree.
        joint.useLimits = !m_debugDontUseLimits;
        var limits = joint.limits;
        limits.max = startAngleInDegree;
        limits.min = endAngleInDegreeForLabel;
        joint.limits = limits;
        return labelCount;
    }

    public void InitWheelList(List<IVSBrowsingElement> list, IVSBrowsingElement elementSelected)
    {
        IntialisationOfTheWheel(list, "", elementSelected);
    }
    
    /// <summary>
    /// Resets the wheel, then maps button k to item head + k. A null or empty list leaves every
    /// button hidden and m_initializationDone false, so Update stays idle. Without an explicit
    /// item, the first item is chosen, and Selected is set directly without changing materials.
    /// </summary>
    public void IntialisationOfTheWheel(List<IVSBrowsingElement> list, string id, IVSBrowsingElement initializationItem = null)
    {
        m_itemList = list;
        ResetWheel();
        int labelCount = m_labelButtonList.Count;

        // Step 1: Check list
        if (list == null || list.Count <= 0) return;

        // Step 2: Update label by label
        if (initializationItem == null)
        {
            initializationItem = m_itemList[0];
        }

        GameObject labelToClick = null;
        bool isNotChildType = true;

        for (int cptLabel = 0; cptLabel < labelCount; cptLabel++)
        {
            // 1: Update qualified button
            var label = m_labelButtonList[cptLabel];
            int itemIndex = m_headOnItemList + cptLabel;
            var item = getItemAt(itemIndex);
            var newItem = linkLabelWithItem(label, itemIndex);

            // Matched with Equals; if the item falls outside the visible window, no label is
            // selected and Selected stays null.
            if (initializationItem.Equals(item))
                labelToClick = label;

            // m_FirstLabel becomes the first button that shows an item; linkLabelWithItem leaves
            // m_LastLabel on the last one.
            if (newItem != null && isNotChildType)
            {
                m_FirstLabel = label;
                isNotChildType = false;
            }
        }

        // Step 3: Check Label to use
        if (labelToClick)
        {
            Selected = labelToClick.GetComponent<WheelLabelBehaviour>();
        }

        // Step 4: Wheel descendant if exist
        if (m_next && SelectedItem is IVSBrowsingGroup group)
        {
            // The next wheel follows the selected group.
            m_next.InitWheelListAndDescendants(group.Children, null);
        }

        // Reached only with a non-empty list, which Update relies on when it indexes m_itemList[0]
        // and the last item.
        m_initializationDone = true;
    }

    /// <summary>
    /// Indices outside the list hide the button and return null. dir chooses which tracker,
    /// m_LastLabel or m_FirstLabel, the button updates.
    /// </summary>
    private IVSBrowsingElement linkLabelWithItem(GameObject label, int itemIndex, RotationDirection dir = RotationDirection.Rotation_DownToUP)
    {
        IVSBrowsingElement item = getItemAt(itemIndex);
        if (item == null)
        {
            label.SetActive(false);
            return item;
        }

        label.SetActive(true);

        WheelLabelBehaviour wheelLabelBehaviour = label.GetComponent<WheelLabelBehaviour>();
        wheelLabelBehaviour.Item = item;

        wheelLabelBehaviour.m_labelName.SetText(item.Name, true);

        if (dir == RotationDirection.Rotation_DownToUP)
        {
            // DownToup, this is the last on View.
            m_LastLabel = label;
        }
        else
        {
            // UpToDown, this is the first on View.
            m_FirstLabel = label;
        }

        return item;
    }

    /// <summary>
    /// Bounds-checked lookup that returns null for any index outside the list.
    /// </summary>
    private IVSBrowsingElement getItemAt(int itemIndex)
    {
        IVSBrowsingElement item = null;
        if (itemIndex >= 0 && itemIndex < m_itemList.Count)
            item = m_itemList[itemIndex];
        return item;
    }

    /// <summary>
    /// Switches the hinge limits on or off from the turning direction and from whether the tracked
    /// labels show the list's ends, then recycles at most one button per frame.
    /// </summary>
    void Update()
    {
        if (!m_initializationDone) return;

        Vector3 wheelPosision = new Vector3(centerOfRotation.transform.position.x, centerOfRotation.transform.position.y, centerOfRotation.transform.position.z);

        int labelIndex = 0;
        int labelCount = m_labelButtonList.Count - 1;

        GameObject firstLabel = m_labelButtonList[labelIndex];
        GameObject lastLabel = m_labelButtonList[labelCount];

        WheelLabelBehaviour firstWheelLabelBehaviour = m_FirstLabel.GetComponent<WheelLabelBehaviour>();
        WheelLabelBehaviour lastWheelLabelBehaviour = m_LastLabel.GetComponent<WheelLabelBehaviour>();

        // Restrict Angle of the Wheel with his Point of Rotation
        float wheelAngle = centerOfRotation.transform.localEulerAngles.x;
        HingeJoint joint = centerOfRotation.GetComponent<HingeJoint>();
        // A positive diff means the pivot's x angle grew since the last frame.
        float diff = wheelAngle - m_lastWheelRotation;

        // if m_firstElements and m_LastElements collide 
        if (diff < 0 && Equals(lastWheelLabelBehaviour.Item, m_itemList[(m_itemList.Count - 1)]) && Equals(firstWheelLabelBehaviour.Item, m_itemList[0]))
        {
            // if rotation is on Limits AND the last Elements is on last childs , do not use limits and allow rotation
            joint.useLimits = !m_debugDontUseLimits;
        }
        else if (diff > 0 && Equals(firstWheelLabelBehaviour.Item, m_itemList[0]))
        {
            joint.useLimits = !m_debugDontUseLimits;
        }
        else
        {
            // Otherwise the limits are off, so the wheel can keep turning while more items remain.
            joint.useLimits = false;
        }

        int indexCheckFirstButton = 0;

        if (checkIfTheFirstLabelButtonExit(firstLabel, wheelPosision))
        {
            indexCheckFirstButton++;
        }

        // The last button is checked only when the first one did not move.
        if (indexCheckFirstButton == 0 && checkIfTheLastLabelButtonExit(lastLabel, wheelPosision))
        {
            indexCheckFirstButton++;
        }

        m_lastWheelRotation = wheelAngle;
    }

    /// <summary>
    /// Measures button 0's signed angle from the wheel's forward about its right axis, in whole
    /// degrees. Beyond startAngleInDegree by more than 2, and with room to advance, button 0 moves
    /// one step past the last button and shows the new queue item. MoveWindowForward runs only
    /// after the angle test passes, so the window moves only together with a button.
    /// </summary>
    private bool checkIfTheFirstLabelButtonExit(GameObject firstLabel, Vector3 wheelPosision)
    {
        Vector3 firstBtnPos = firstLabel.transform.position;
        Vector3 vecToActualPos = new Vector3(firstBtnPos.x, firstBtnPos.y, firstBtnPos.z) - wheelPosision;
        vecToActualPos.Normalize();
       
        if (
            (int)Vector3.SignedAngle(vecToActualPos, transform.forward, transform.right) > (startAngleInDegree +2)
            && MoveWindowForward()
            )
        {
            GameObject labelButton = m_labelButtonList[0];
            m_labelButtonList.RemoveAt(0);
            GameObject lastButton = m_labelButtonList[m_labelButtonList.Count - 1];
            // Takes the last button's place, then steps one degreeStepInDegree past it.
            labelButton.transform.localPosition = lastButton.transform.localPosition;
            labelButton.transform.RotateAround(transform.position, transform.right, degreeStepInDegree);

            linkLabelWithItem(labelButton, m_QueueOnItemList, RotationDirection.Rotation_UPToDown);

            m_labelButtonList.Add(labelButton);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Mirror for the last button: below endAngleInDegreeForLabel by more than 2, and able to move
    /// back, it is placed one step before button 0 and shows the new head item.
    /// </summary>
    private bool checkIfTheLastLabelButtonExit(GameObject lastLabel, Vector3 wheelPosision)
    {
        Vector3 vecToActualPos = lastLabel.transform.position - wheelPosision;
        vecToActualPos.Normalize();

        if (
            (int)Vector3.SignedAngle(vecToActualPos, transform.forward, transform.right) < (endAngleInDegreeForLabel - 2) 
            && MoveWindowBackward()
            )
        {
            GameObject labelButton = m_labelButtonList[m_labelButtonList.Count - 1];
            m_labelButtonList.RemoveAt(m_labelButtonList.Count - 1);
            GameObject firstButton = m_labelButtonList[0];
            labelButton.transform.localPosition = firstButton.transform.localPosition;
            labelButton.transform.RotateAround(wheelPosision, transform.right, -degreeStepInDegree);

            linkLabelWithItem(labelButton, m_headOnItemList);

            m_labelButtonList.Insert(0, labelButton);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Turns the wheel so the grabbed handle follows the hand. Both points are taken in the wheel's
    /// local space with x zeroed, which leaves their directions in the rotation plane. Example:
    /// handle at local (0,0,1) and hand at (0,1,0) give SignedAngle +90, and rotateIfItCan turns by
    /// -90 about right, carrying the handle onto the hand's direction.
    /// </summary>
    internal void isDragged(WheelHandleBehaviour handle, Hand hand)
    {
        // The first handle to drag owns the wheel; others are ignored until release.
        if (!m_draggingHandle || m_draggingHandle == handle)
        {
            m_draggingHandle = handle;
            m_draggingHand = hand;

            Vector3 v1 = handle.gameObject.transform.localPosition;
            Vector3 v2 = transform.InverseTransformPoint(hand.transform.position);
            v2.x = 0; v1.x = 0;
            v1.Normalize();
            v2.Normalize();

            float diff = Vector3.SignedAngle(v2, v1, Vector3.right);

            rotateIfItCan(diff);
        
        }
    }

    /// <summary>
    /// Only the owning handle can end the drag.
    /// </summary>
    internal void release(WheelHandleBehaviour handle)
    {
        if (m_draggingHandle == handle)
        {
            m_draggingHandle = null;
            m_draggingHand = null;
        }
    }

    /// <summary>
    /// While a handle is held, ends the drag when the hand's best grab type is None or
    /// (GrabTypes)5; otherwise it reapplies the hand position through isDragged.
    /// </summary>
    void RotationOfTheWheel()
    {
        if (m_draggingHandle != null)
        {
            var hand = m_draggingHand;

            var grabEnding = hand.GetGrabEnding(GrabTypes.None);


            GrabTypes bestGrabType = hand.GetBestGrabbingType();
                 if (bestGrabType == GrabTypes.None || bestGrabType == (GrabTypes)5)
                 {
                    // v This to simulate Hover Exit
                    release(m_draggingHandle);
                 }
                 else
                 {
                     Debug.Log("releasing from hand "+ hand?.ToString());
                     isDragged(m_draggingHandle, hand);
                     
                 }
        }
    }

    /// <summary>
    /// A zero diff is governed by the negative flag. The turn is by -diff, about the wheel's own
    /// position and right axis.
    /// </summary>
    public void rotateIfItCan(float diff)
    {
        if((diff > 0)? m_allowRotationPositif: m_allowRotationNegatif)
            transform.RotateAround(transform.position, transform.right, -diff);
    }
}
