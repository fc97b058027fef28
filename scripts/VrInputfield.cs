/*
 * Lets a Unity InputField or a TMP_InputField, chosen by m_isUsingTmpInputField, be edited with a
 * KeyboardController from VR hands, camera raycasts or the desktop mouse. Selecting the field
 * turns off desktop input. It then spawns a keyboard from the prefab or reuses a registered one,
 * seeds it with the current text and hooks the update, submit and cancel callbacks. Submit or
 * cancel unselects the field, which destroys a spawned keyboard but at most hides a registered
 * one.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using Script;
using Script.Interaction.SelectionSystem.Raycast;
using Script.Interfaces;

public class VrInputfield : MonoBehaviour, IRaycastable, ICameraRaycastable
{
	[SerializeField]
	private bool m_isUsingTmpInputField;

	public InputField m_inputfield;

	[SerializeField]
	public TMP_InputField m_tmpInputField;

	public KeyboardController m_keyboard;

	public Player m_player;

	[SerializeField]
	private GameObject keyboardPrefab;

	public bool IsSelected = false;

	private bool m_hasExistantKeyboard = false;

	[SerializeField]
	private bool m_hideAfterConfirmation = false;

	[SerializeField]
	private bool m_activateKeyboardOnClick = true;

	/// <summary>
	/// Every other member uses the field that m_isUsingTmpInputField picks, so that one must be
	/// assigned here or be present on this object.
	/// </summary>
	private void Awake()
	{
		IsSelected = false;
		if (m_isUsingTmpInputField)
		{
			if (!m_tmpInputField)
			{
				m_tmpInputField = gameObject.GetComponent<TMP_InputField>();
			}
			m_tmpInputField.onEndEdit.AddListener(ActivateInputWhenDesktop);
			m_tmpInputField.onSelect.AddListener(OnShowAndAssignKeyboard);
		}
		else
		{
			if (!m_inputfield)
			{
				m_inputfield = gameObject.GetComponent<InputField>();
			}
			m_inputfield.onEndEdit.AddListener(ActivateInputWhenDesktop);
		}
		m_player = Player.instance;
		// A keyboard assigned in the Inspector counts as registered: it is reused and never
		// destroyed by this component.
		m_hasExistantKeyboard = m_keyboard;
	}

	private void Start()
	{
		if (!(GetComponent<Collider>() != null))
		{
			BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>();
			Rect rect = gameObject.GetComponent<RectTransform>().rect;
			// The collider matches the rect's width and height and has a depth of 30, so hand and
			// ray hits register on the field.
			boxCollider.size = new Vector3(rect.width, rect.height, 30f);
		}
	}

	private void OnShowAndAssignKeyboard(string arg0)
	{
		if (!VSPlayer.Instance.IsVRMode())
		{
			// Desktop input stays off while editing and is restored by ActivateInputWhenDesktop
			// when onEndEdit fires.
			InputManager.ActivateAllDesktopInput(false);
		}
		if (!(m_keyboard == null))
		{
			if (!m_keyboard.gameObject.activeInHierarchy)
			{
				m_keyboard.gameObject.SetActive(value: true);
			}
			if ((bool)m_tmpInputField)
			{
				m_keyboard.SetInputText(m_tmpInputField);
			}
		}
	}

	private void OnHandHoverBegin(Hand hand)
	{
	}

	public void ActivateInputWhenDesktop(string text)
	{
		InputManager.ActivateAllDesktopInput(true);
	}

	private void HandHoverUpdate(Hand hand)
	{
		GrabTypes grabStartingType = hand.GetGrabStarting();
		if (m_isUsingTmpInputField)
		{
			if (m_tmpInputField.interactable)
			{
				InteractWithKeyboardViaHand(grabStartingType);
			}
		}
		else if (m_inputfield.interactable)
		{
			InteractWithKeyboardViaHand(grabStartingType);
		}
	}

	private void OnHandHoverEnd(Hand hand)
	{
	}

	public void OnRaycastHoverBegin(HandRaycastForUI.RaycastStruct rayStr)
	{
	}

	public void OnRaycastHoverClick(HandRaycastForUI.RaycastStruct raycastStruct)
	{
		if (m_isUsingTmpInputField && !m_tmpInputField.interactable)
		{
			return;
		}
		// Clicks are handled when click activation is on or a keyboard is already visible. Either
		// way the caret moves to the hit point before selection.
		if (m_activateKeyboardOnClick || ((bool)m_keyboard && m_keyboard.gameObject.activeInHierarchy))
		{
			if ((bool)m_keyboard)
			{
				m_keyboard.SetInputText(m_tmpInputField);
			}
			SelectCaretLocation(raycastStruct.e.hitPoint);
			InteractWithKeyboard();
		}
	}

	public static int FindIntersectingCharacter(TMP_Text text, Vector3 position, bool visibleOnly)
	{
		RectTransform transform = text.rectTransform;
		// Each character quad's corners are built in the text's local space from bottomLeft and
		// topRight and then moved to world space. The first quad containing position wins, and a
		// miss returns characterCount + 1, for example 4 for "abc".
		for (int i = 0; i < text.textInfo.characterCount; i++)
		{
			TMP_CharacterInfo character = text.textInfo.characterInfo[i];
			if (!visibleOnly || character.isVisible)
			{
				Vector3 bottomLeft = transform.TransformPoint(character.bottomLeft);
				Vector3 topLeft = transform.TransformPoint(new Vector3(character.bottomLeft.x, character.topRight.y, 0f));
				Vector3 topRight = transform.TransformPoint(character.topRight);
				Vector3 bottomRight = transform.TransformPoint(new Vector3(character.topRight.x, character.bottomLeft.y, 0f));
				if (PointIntersectRectangle(position, bottomLeft, topLeft, topRight, bottomRight))
				{
					return i;
				}
			}
		}
		return text.textInfo.characterCount + 1;
	}

	private static bool PointIntersectRectangle(Vector3 m, Vector3 a, Vector3 b, Vector3 c, Vector3 d)
	{
		// Projection test: m is inside when the projection of AM onto AB lies in [0, |AB|²] and
		// the projection of BM onto BC lies in [0, |BC|²]. For a=(0,0), b=(0,1), c=(2,1),
		// m=(1,0.5) the values are 0.5 in [0,1] and 2 in [0,4], so the result is true. Distance
		// from the plane is not checked.
		Vector3 ab = b - a;
		Vector3 am = m - a;
		Vector3 bc = c - b;
		Vector3 bm = m - b;
		float amOnAb = Vector3.Dot(ab, am);
		float bmOnBc = Vector3.Dot(bc, bm);
		if (!(0f <= amOnAb) || !(amOnAb <= Vector3.Dot(ab, ab)) || !(0f <= bmOnBc))
		{
			return false;
		}
		return bmOnBc <= Vector3.Dot(bc, bc);
	}

	public void SelectCaretLocation(Vector3 position)
	{
		if (m_isUsingTmpInputField)
		{
			int characterIndex = FindIntersectingCharacter(m_tmpInputField.textComponent, position, visibleOnly: true);
			m_tmpInputField.selectionStringAnchorPosition = characterIndex;
			m_tmpInputField.caretPosition = characterIndex;
			if ((bool)m_keyboard)
			{
				m_keyboard.ResetSavedVerticalPosition();
			}
		}
		else
		{
			Debug.Log("[textinput] cant set caret using basic inputfield");
		}
	}

	public void OnRaycastHoverUpdate(HandRaycastForUI.RaycastStruct rayStr)
	{
	}

	public void OnRaycastHoverEnd()
	{
	}

	private void InteractWithKeyboardViaHand(GrabTypes grabStartingType)
	{
		// Either the start of a pinch or a released left mouse button opens the keyboard.
		if (grabStartingType == GrabTypes.Pinch || InputManager.Instance.GetMouseButtonUp(0))
		{
			InteractWithKeyboard();
		}
	}

	public void InteractWithKeyboard()
	{
		// In VR, a second interaction on a field that is already selected and focused acts as a
		// toggle and unselects it.
		if (IsSelected && ((!m_isUsingTmpInputField && m_inputfield.isFocused) || (m_isUsingTmpInputField && m_tmpInputField.isFocused)) && VSPlayer.Instance.IsVRMode())
		{
			OnRaycastUnselect();
			return;
		}
		IsSelected = true;
		if (m_isUsingTmpInputField)
		{
			m_tmpInputField.ActivateInputField();
			m_tmpInputField.Select();
		}
		else
		{
			m_inputfield.ActivateInputField();
			m_inputfield.Select();
		}
		InputManager.ActivateAllDesktopInput(false);
		// A keyboard spawned by an earlier selection is torn down through OnRaycastUnselect, so a
		// fresh one is created below.
		if ((bool)m_keyboard && !m_hasExistantKeyboard)
		{
			OnRaycastUnselect();
		}
		CreateAndInitializeKeyboard();
	}

	private void CreateAndInitializeKeyboard()
	{
		if (!m_hasExistantKeyboard)
		{
			// With no registered keyboard, one is spawned from the prefab on each selection and
			// placed relative to this field.
			m_keyboard = UnityEngine.Object.Instantiate(keyboardPrefab).GetComponent<KeyboardController>();
			m_keyboard.SetPositionAccordingToUser(base.transform);
		}
		if (!m_keyboard.gameObject.activeInHierarchy)
		{
			m_keyboard.gameObject.SetActive(value: true);
		}
		if (m_hasExistantKeyboard && (bool)m_tmpInputField)
		{
			m_keyboard.SetInputText(m_tmpInputField);
		}
		m_keyboard.InitializeText((!m_isUsingTmpInputField) ? m_inputfield.text : m_tmpInputField.text);
		m_keyboard.SetListenersForKeyboardEvents(MyTextUpdate, OnSubmit, OnCancel);
	}

	private void DestroyKeyboard()
	{
		// A registered keyboard is never destroyed here. It is only hidden, and only when
		// m_hideAfterConfirmation is set.
		if (m_hasExistantKeyboard || !m_keyboard)
		{
			if (m_hasExistantKeyboard && (bool)m_keyboard && m_hideAfterConfirmation)
			{
				m_keyboard.gameObject.SetActive(value: false);
			}
			return;
		}
		// The TMP field's listeners are reset to the ones added in Awake.
		if (m_isUsingTmpInputField)
		{
			m_tmpInputField.onSelect.RemoveAllListeners();
			m_tmpInputField.onEndEdit.RemoveAllListeners();
			m_tmpInputField.onEndEdit.AddListener(ActivateInputWhenDesktop);
			m_tmpInputField.onSelect.AddListener(OnShowAndAssignKeyboard);
		}
		UnityEngine.Object.Destroy(m_keyboard.gameObject);
		m_keyboard = null;
	}

	public void RegisterKeyboard(KeyboardController newKeyboard)
	{
		// A keyboard that is already held is released first: a spawned one is destroyed and a
		// registered one is at most hidden.
		if ((bool)m_keyboard)
		{
			DestroyKeyboard();
		}
		m_keyboard = newKeyboard;
		m_hasExistantKeyboard = true;
	}

	public void OnRaycastUnselect()
	{
		if (m_isUsingTmpInputField)
		{
			m_tmpInputField.DeactivateInputField();
		}
		else
		{
			m_inputfield.DeactivateInputField();
		}
		IsSelected = false;
		if ((bool)m_keyboard)
		{
			// Keyboard listeners are cleared before teardown so that a kept registered keyboard
			// stops writing into this field.
			m_keyboard.RemoveAllListeners();
		}
		DestroyKeyboard();
	}

	private void MyTextUpdate(string message)
	{
		if (m_isUsingTmpInputField)
		{
			m_tmpInputField.text = message;
		}
		else
		{
			m_inputfield.text = message;
		}
	}

	public string GetTextValue()
	{
		if (m_isUsingTmpInputField)
		{
			return m_tmpInputField.text;
		}
		return m_inputfield.text;
	}

	private void OnCancel()
	{
		OnRaycastUnselect();
	}

	private void OnSubmit(string message)
	{
		if (m_isUsingTmpInputField)
		{
			m_tmpInputField.text = message;
		}
		else
		{
			m_inputfield.text = message;
		}
		OnRaycastUnselect();
	}

	public void DeactivateInputField()
	{
		if (m_isUsingTmpInputField)
		{
			m_tmpInputField.DeactivateInputField();
		}
		else
		{
			m_inputfield.DeactivateInputField();
		}
	}

	public void OnCameraRaycasterHoverClick(HandRaycastForUI.RaycastStruct rayStr)
	{
		OnRaycastHoverClick(rayStr);
	}

	public void OnCameraRaycasterHandHoverBegin(HandRaycastForUI.RaycastStruct rayStr)
	{
		OnHandHoverBegin(rayStr.hand);
	}

	public void OnCameraRaycasterHandHoverUpdate(HandRaycastForUI.RaycastStruct rayStr)
	{
		HandHoverUpdate(rayStr.hand);
		// With ctrl set, TMP moves the caret to the end of the whole text rather than the end of
		// the current line.
		if (VSPlayer.Instance.IsVRMode() && rayStr.hand.GetGrabStarting() == GrabTypes.Pinch && m_isUsingTmpInputField)
		{
			m_tmpInputField.MoveToEndOfLine(shift: false, ctrl: true);
		}
	}

	public void OnCameraRaycasterHandHoverEnd(HandRaycastForUI.RaycastStruct rayStr)
	{
		OnHandHoverEnd(rayStr.hand);
	}

	public void OnCameraRaycasterHoverDragging(HandRaycastForUI.RaycastStruct rayStr)
	{
	}

	public void OnCameraRaycasterDragEnd(HandRaycastForUI.RaycastStruct rayStr)
	{
	}

	public void OnCameraRaycasterUnblockDropdown()
	{
	}
}
