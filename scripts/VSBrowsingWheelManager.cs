/*
 * Drives a row of linked browsing wheels over one of three element trees and shows a preview of
 * the picked 3D item. Initialize stores the trees, picks the starting one and builds the wheels,
 * chaining each to the next through SetNext. Switching trees or searching replaces the current
 * tree and resets the first wheel to its top level. When a label is picked, processNewItemSelected
 * drops the previous preview, asks the display manager for a new one and fills the info texts.
 * Initialize only picks up the floors/rooms tree once Start has cached the room manager.
 */
using Script._3DModelDisplay;
using Script.BrowsingWheel;
using Script.Premises;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Valve.VR;
using VS.Interaction;
using Valve.VR.InteractionSystem;


[Obsolete]
public class VSBrowsingWheelManager : MonoBehaviour
{
	public enum WheelTreeType
	{
		MSZ_TREE = 0,
		RF_TREE = 1,
		FLOOR_ROOM_TREE = 2
	}

	public GameObject WheelPrefab;

	[SerializeField]
	private string m_itemSearchingString = "";

	/// <summary>
	/// The selection texts by index: 0 file path, 1 tree path, 2 size, 3 bounding-box center, 4
	/// floor and room; processNewItemSelected needs at least five entries.
	/// </summary>
	[Header("Object Selected Infos")]
	[SerializeField]
	public List<TextMeshPro> m_infoInputList = new List<TextMeshPro>();

    /// <summary>
    /// Number of wheels CreateWheels builds and chains; with zero, Initialize builds none and skips
    /// filling them.
    /// </summary>
    public int m_nbWheels = 3;

	public float m_distBtwWheels = 0.5f;

	public List<SimpleBrowsingGroup> m_floorsRoomsTree;

	/// <summary>
	/// The tree the first wheel shows at its top level; every switch, search and reset goes through
	/// it.
	/// </summary>
	private List<IVSBrowsingElement> m_currentBrowsingTree;

	private List<SimpleBrowsingGroup> m_RFElementarySystemTree;

	/// <summary>
	/// Wheels in row order, index 0 being the one GoBackAtTheBegin and Initialize refill; Replace
	/// can swap an entry in place.
	/// </summary>
	private List<VSBrowsingWheelBehaviour> m_wheelList = new List<VSBrowsingWheelBehaviour>();

	public GameObject FirstWheel;

	public GameObject m_virtualCam;

	public GameObject m_ObjectDisplayZone;

	public GameObject m_3DModelMiniaturePrefab;

	public GameObject m_waitAnimation;

	private VSDisplayContext m_currentRepresentation;

	private IVSBrowsingElement m_selectedItem;

	/// <summary>
	/// Captured from FirstWheel in Initialize before CreateWheels, so the layout is still known
	/// after FirstWheel is deactivated on later rebuilds.
	/// </summary>
	public Vector3 m_firstWheelPosition;

	public Vector3 m_firstWheelForward;

	public Vector3 m_firstWheelUp;

	public Vector3 m_firstWheelRight;

	private Model3DManager m_3DObjectManager;

	private RoomManager m_roomManager;

	private DisplayManager m_displayManager;

	/// <summary>
	/// True until the first Initialize builds the wheels; while true, createWheel reuses the
	/// scene's FirstWheel for index 0 instead of instantiating the prefab.
	/// </summary>
	private bool m_begin = true;

	public bool bChangeToRoomList;

	public bool bChangeToSchematizationList;

	public bool bChangeTo3DModelList;

	public bool bStartFromTheBegin;

	public bool bItemSearchingActivation;

	private List<RvDEItemGroup> m_3DModelsTree;

	/// <summary>
	/// Reused across searches and handed over as the current tree, so the next search clears the
	/// shown tree in place before refilling it.
	/// </summary>
	private List<IVSBrowsingElement> m_KeyboardSearchingResultList = new List<IVSBrowsingElement>();

	public IVSBrowsingElement SelectedItem()
	{
		return m_selectedItem;
	}

	private void Start()
	{
		// The floors/rooms tree and the preview's display come from the program's managers.
		m_roomManager = Script.General.Managers.GlobalManager.Instance.RoomManager;
		m_displayManager = Script.General.Managers.GlobalManager.Instance.DisplayManager;
	}

	public void SetSearchValue(string searcValue)
	{
		m_itemSearchingString = searcValue;
	}

	/// <summary>
	/// Each flag runs its action once and clears itself; the RF and 3D model flags stay set until
	/// Initialize has supplied those trees, then fire on the next frame.
	/// </summary>
	private void Update()
	{
		if (bChangeToRoomList)
		{
			SwitchToFloorPremiseTree();
			bChangeToRoomList = false;
		}
		if (bChangeToSchematizationList && m_RFElementarySystemTree != null)
		{
			SwitchToRFTree();
			bChangeToSchematizationList = false;
		}
		if (bChangeTo3DModelList && m_3DModelsTree != null)
		{
			SwitchToMSZTree();
			bChangeTo3DModelList = false;
		}
		if (bStartFromTheBegin)
		{
			GoBackAtTheBegin();
			bStartFromTheBegin = false;
		}
	}

	public void SwitchToAnotherBrowsingTree(WheelTreeType treeType)
	{
		switch (treeType)
		{
		case WheelTreeType.RF_TREE:
			SwitchToRFTree();
			break;
		case WheelTreeType.FLOOR_ROOM_TREE:
			SwitchToFloorPremiseTree();
			break;
		// MSZ_TREE and any other value fall to this branch.
		default:
			SwitchToMSZTree();
			break;
		}
	}

	public void SwitchToMSZTree()
	{
	}

	public void SwitchToRFTree()
	{
		if (m_RFElementarySystemTree == null || m_RFElementarySystemTree.Count <= 0)
		{
			Debug.LogError("ERROR- VSBrowsingWheelManager: No RF Tree Available, check if a there is a RF item in the 3D Model Folder");
			return;
		}
		// ConvertAll upcasts into a new list, so the wheels browse a separate list from the stored
		// groups; SetCurrentBrowsingTree then resets the first wheel to its top.
		m_currentBrowsingTree = m_RFElementarySystemTree.ConvertAll((SimpleBrowsingGroup elt) => (IVSBrowsingElement)elt);
		SetCurrentBrowsingTree(m_currentBrowsingTree);
	}

	public void SwitchToFloorPremiseTree()
	{
		if (m_floorsRoomsTree == null || m_floorsRoomsTree.Count <= 0)
		{
			Debug.LogError("ERROR- VSBrowsingWheelManager: No FloorRoom Tree Available, check if a there is a correct Room Path in the project.conf File");
			return;
		}
		m_currentBrowsingTree = m_floorsRoomsTree.ConvertAll((SimpleBrowsingGroup elt) => (IVSBrowsingElement)elt);
		SetCurrentBrowsingTree(m_currentBrowsingTree);
	}

	public void DeactivateInputWhenKeyboardSelected()
	{
		// Pairs with ActivateInputWhenKeyboardDeselected: desktop input stays off from keyboard
		// selection until deselection.
		Script.InputManager.ActivateAllDesktopInput(false);
	}

	public void ActivateInputWhenKeyboardDeselected()
	{
		Script.InputManager.ActivateAllDesktopInput(true);
	}

	public void ItemSearchingItemSearchingByKeyboardFromTmpInputField(TMP_InputField inputField)
	{
		ItemSearchingByKeyboard(inputField.text);
	}

	public void ItemSearchingItemSearchingByKeyboardFromTextUi(Text textUi)
	{
		ItemSearchingByKeyboard(textUi.text);
	}

	/// <summary>
	/// Searches only the 3D models tree, so Initialize must have supplied a non-null one; the
	/// results replace the current tree and reset the wheels.
	/// </summary>
	public void ItemSearchingByKeyboard(string searchValue)
	{
		List<IVSBrowsingElement> list = m_3DModelsTree.ConvertAll((RvDEItemGroup elt) => (IVSBrowsingElement)elt);
		m_KeyboardSearchingResultList.Clear();
		foreach (IVSBrowsingElement item in list)
		{
			ItemSearchingByKeyboardRecursive(item, searchValue, m_KeyboardSearchingResultList);
		}
		SetCurrentBrowsingTree(m_KeyboardSearchingResultList);
	}

	public static void ItemSearchingByKeyboardRecursive(IVSBrowsingElement element, string stringSearched, List<IVSBrowsingElement> KeyboardSearchingResultList)
	{
		// Case-insensitive substring test on every node, groups included; an empty search string
		// matches all nodes. Example: "pump" matches a group "Main Pump" and its child "Pump A",
		// giving two flat results in visiting order, parent first.
		if (element.Name.ToLower().Contains(stringSearched.ToLower()))
		{
			KeyboardSearchingResultList.Add(element);
		}
		// Leaves stop the descent; groups are searched child by child, depth first.
		if (!(element is IVSBrowsingGroup))
		{
			return;
		}
		foreach (IVSBrowsingElement child in (element as IVSBrowsingGroup).Children)
		{
			ItemSearchingByKeyboardRecursive(child, stringSearched, KeyboardSearchingResultList);
		}
	}

	private void CreateWheels()
	{
		foreach (VSBrowsingWheelBehaviour oldWheel in m_wheelList)
		{
			if (oldWheel == null)
			{
				continue;
			}
			// FirstWheel is only deactivated, as Initialize still reads its transform on later
			// calls; every other old wheel is destroyed.
			if (oldWheel.gameObject == FirstWheel)
			{
				FirstWheel.SetActive(false);
			}
			else
			{
				UnityEngine.Object.Destroy(oldWheel.gameObject);
			}
		}
		m_wheelList.Clear();
		VSBrowsingWheelBehaviour previousWheel = null;
		// Builds wheels in order and links each to the next, so with three wheels SetNext links 0
		// to 1 and 1 to 2; the last has no next.
		for (int i = 0; i < m_nbWheels; i++)
		{
			VSBrowsingWheelBehaviour newWheel = createWheel(i);
			if (previousWheel != null)
			{
				previousWheel.SetNext(newWheel);
			}
			m_wheelList.Add(newWheel);
			previousWheel = newWheel;
		}
	}

	public VSBrowsingWheelBehaviour createWheel(int index)
	{
		// Wheels line up along the first wheel's right axis, all facing the same way; with 0.5
		// spacing, index 2 sits 1.0 unit from the first position.
		Vector3 position = m_firstWheelPosition + m_firstWheelRight * m_distBtwWheels * index;
		Quaternion rotation = Quaternion.LookRotation(m_firstWheelForward, m_firstWheelUp);
		// Index 0 on the first build reuses FirstWheel; every other case instantiates the prefab.
		GameObject gameObject = ((index != 0 || !m_begin) ? UnityEngine.Object.Instantiate(WheelPrefab, position, rotation) : FirstWheel);
		gameObject.name = "Wheel " + (index + 1);
		VSBrowsingWheelBehaviour wheelBehaviour = gameObject.GetComponent<VSBrowsingWheelBehaviour>();
		wheelBehaviour.m_wheelManager = this;
		// Handles alternate sides: even indexes (0, 2) on the right, odd ones (1) on the left.
		wheelBehaviour.m_handlePosition = ((index % 2 != 0) ? VSBrowsingWheelBehaviour.handlePositionEnum.LEFT : VSBrowsingWheelBehaviour.handlePositionEnum.RIGHT);
		wheelBehaviour.Init(index);
		// Setting parent keeps the world pose given by Instantiate, or, for a reused FirstWheel,
		// the pose it already had.
		gameObject.transform.parent = base.transform;
		return wheelBehaviour;
	}

	public void GoBackOneLevelAbove()
	{
		// Needs at least one wheel; with nothing selected on it, or a top-level selection, it does
		// nothing.
		VSBrowsingWheelBehaviour firstWheel = m_wheelList[0];
		IVSBrowsingElement selectedItem = firstWheel.SelectedItem;
		if (selectedItem == null)
		{
			return;
		}
		IVSBrowsingElement parent = selectedItem.Parent;
		if (parent == null)
		{
			return;
		}
		IVSBrowsingGroup grandParent = parent.Parent;
		// Shows the parent's siblings: the grandparent's children, or the top-level tree when the
		// parent is itself top-level.
		List<IVSBrowsingElement> children = ((grandParent != null) ? grandParent.Children : m_currentBrowsingTree);
		firstWheel.InitWheelListAndDescendants(children, null);
	}

	public void GoBackAtTheBegin()
	{
		// Does nothing before Initialize has built wheels.
		if (m_wheelList.IsNullOrEmpty())
		{
			return;
		}
		// Runs ResettWheelListAndAscendants on the first wheel, then refills it from the top of
		// the current tree.
		m_wheelList[0].ResettWheelListAndAscendants();
		m_wheelList[0].InitWheelListAndDescendants(m_currentBrowsingTree, null);
	}

	public void SetCurrentBrowsingTree(List<IVSBrowsingElement> currentBrowsingTree)
	{
		m_currentBrowsingTree = currentBrowsingTree;
		GoBackAtTheBegin();
	}

	public void processNewItemSelected(GameObject labelSelected)
	{
		IVSBrowsingElement item = labelSelected.GetComponent<WheelLabelBehaviour>().Item;
		List<string> list = new List<string>();
		// The path is collected from the label's own item, before a delegate is swapped for its
		// target below.
		VsBaseItem.getTree(item, list);
		if (item is VSBrowsingDelegate)
		{
			item = (item as VSBrowsingDelegate).GetDelegate();
		}
		// The old preview is dropped and the loader hidden before any early return, so picking a
		// non-RvDEItem or having no display zone leaves nothing shown.
		if ((bool)m_currentRepresentation)
		{
			m_displayManager.DestroyAsync(m_currentRepresentation);
			m_currentRepresentation = null;
		}
		StopLoadAnimation();
		if (!(m_ObjectDisplayZone != null) || !(item is Script._3DModelDisplay.RvDEItem))
		{
			return;
		}
		Script._3DModelDisplay.RvDEItem rvDEItem;
		if ((rvDEItem = item as Script._3DModelDisplay.RvDEItem) != null)
		{
			float sizeOfTheItem = 0f;
			// m_selectedItem only changes for RvDEItem picks; other picks keep the previous one.
			m_selectedItem = rvDEItem;
			VSDisplayContext displayContext = new VSDisplayContext(rvDEItem, VSDisplayContext.DisplayType.PREVIEW, null);
			displayContext.AddOnDisplayOnce(StopLoadAnimation);
			displayContext.AddOnDisplayOnce(delegate(GameObject go)
			{
				go.name = rvDEItem.Name;
				go.GetComponent<VSItemBehaviour>().m_structureNode = rvDEItem;
				go.transform.position = m_ObjectDisplayZone.transform.position;
				Bounds bounds = m_ObjectDisplayZone.GetComponent<MeshRenderer>().bounds;
				RvBox boundingBox = rvDEItem.BB;
				// The scale fits the item's largest bounding-box extent component into the
				// smallest side of the display zone's bounds: a 0.4 side and an extent of 2 give a
				// scale of 0.2.
				sizeOfTheItem = Math.Max(boundingBox.getExtant().x, Math.Max(boundingBox.getExtant().y, boundingBox.getExtant().z));
				m_infoInputList[2].text = sizeOfTheItem + " mètres";
				float scale = Math.Min(bounds.size.x, Math.Min(bounds.size.y, bounds.size.z)) / sizeOfTheItem;
				go.transform.localScale *= scale;
				go.transform.parent = m_ObjectDisplayZone.transform;
			});
			// Kept so the next pick can destroy this preview through the display manager.
			m_currentRepresentation = displayContext;
			// The size waits for the display callback, which may run at once, before the lines below.
			m_infoInputList[2].text = "...";
			m_displayManager.DisplayAsync(displayContext, true);
			StartLoadAnimation();
			if ((bool)m_virtualCam)
			{
				m_virtualCam.transform.position = rvDEItem.BB.center();
			}
			m_ObjectDisplayZone.SetActive(value: true);
			// These placeholders are overwritten on the lines below, except text 4 when the item
			// has no room.
			m_infoInputList[0].text = "...";
			m_infoInputList[1].text = "...";
			m_infoInputList[3].text = "...";
			m_infoInputList[4].text = "...";
			m_infoInputList[0].text = rvDEItem.ParentGroup.getFilePath();
			m_infoInputList[1].text = "";
			// Writes the collected path from its last entry to its first, joined by " / ": a list
			// ["C", "B", "A"] prints "A / B / C".
			for (int index = list.Count - 1; index >= 0; index--)
			{
				m_infoInputList[1].text += list[index];
				if (index != 0)
				{
					m_infoInputList[1].text += " / ";
				}
			}
			m_infoInputList[3].text = rvDEItem.BB.center().ToString();
			PremiseBehaviour premise = null;
			if (rvDEItem.RoomList != null && rvDEItem.RoomList.Count > 0)
			{
				// Only the item's first room is shown.
				premise = rvDEItem.RoomList[0];
			}
			if ((bool)premise)
			{
				RealPremiseBehaviour realPremiseBehaviour = premise as RealPremiseBehaviour;
				Script.Pov.IO.ProjectFloor bestProjectFloor = ((realPremiseBehaviour != null) ? realPremiseBehaviour.GetBestProjectFloor() : null);
				rvDEItem.ParentGroup.getFilePath();
				// The floor name comes from GetBestProjectFloor only for a RealPremiseBehaviour;
				// otherwise "..." stands before the room name.
				m_infoInputList[4].text = ((bestProjectFloor != null) ? bestProjectFloor.Name : "...") + " / " + premise.name;
			}
		}
	}

	private void StartLoadAnimation()
	{
		m_waitAnimation.SetActive(value: true);
	}

	private void StopLoadAnimation()
	{
		m_waitAnimation.SetActive(value: false);
	}

	public void Replace(int wheelId, VSBrowsingWheelBehaviour vsBrowsingWheelBehaviour)
	{
		// Lets a wheel put itself at its index in the row; wheelId must already exist in
		// m_wheelList.
		m_wheelList[wheelId] = vsBrowsingWheelBehaviour;
	}

	public void Initialize(List<RvDEItemGroup> modelsTree, List<SimpleBrowsingGroup> RFTree)
	{
		m_3DModelsTree = modelsTree;
		m_RFElementarySystemTree = RFTree;
		if ((bool)m_roomManager)
		{
			m_floorsRoomsTree = m_roomManager.m_floorsRoomsTree;
		}
		// Picks the starting tree in order: 3D models, then floors/rooms, then RF; if all are
		// empty it logs and returns before any wheel is built.
		if (modelsTree != null && modelsTree.Count > 0)
		{
			m_currentBrowsingTree = modelsTree.ConvertAll((RvDEItemGroup elt) => (IVSBrowsingElement)elt);
		}
		else if (m_floorsRoomsTree != null && m_floorsRoomsTree.Count > 0)
		{
			m_currentBrowsingTree = m_floorsRoomsTree.ConvertAll((SimpleBrowsingGroup elt) => (IVSBrowsingElement)elt);
		}
		else
		{
			if (RFTree == null || RFTree.Count <= 0)
			{
				Debug.LogError(base.name + ": Object Tree of the 3DObjectManager is empty, no 3D have been loaded! Check the 3DObjectManager checkbox of the globalManager, or the 3DObjectManagerPath ");
				return;
			}
			m_currentBrowsingTree = RFTree.ConvertAll((SimpleBrowsingGroup elt) => (IVSBrowsingElement)elt);
		}
		m_firstWheelPosition = FirstWheel.transform.position;
		m_firstWheelForward = FirstWheel.transform.forward;
		m_firstWheelUp = FirstWheel.transform.up;
		m_firstWheelRight = FirstWheel.transform.right;
		CreateWheels();
		// Later calls rebuild every wheel, index 0 included, from the prefab.
		m_begin = false;
		if (m_wheelList.Count > 0)
		{
			m_wheelList[0].InitWheelListAndDescendants(m_currentBrowsingTree, null);
		}
	}
}
