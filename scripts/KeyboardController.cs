using System;
using UnityEngine;
using UnityEngine.Events;

using TMPro;

using Valve.VR.InteractionSystem;


/// <summary>
/// This script handles events to and from a keyboard. The events are 
/// public and are to be called by the VR player. The rest of the code
/// are helper functions and other variables used for monitoring the
/// state of the keyboard. 
/// </summary>
public class KeyboardController : MonoBehaviour
{
    [System.Serializable]
    public class KeyboardUpdateEvent : UnityEvent<string> { }
    [System.Serializable]
    public class KeyboardSubmitEvent : UnityEvent<string> { }

    [SerializeField]
    private TMP_InputField m_textInput;

    [Tooltip("Used to calculate character width in text")]
    [SerializeField]
    private Font m_defaultFont;

    protected bool m_capsLocked;

    /// <summary>
    /// Horizontal offset of the caret within its line, saved for vertical moves; -1 means nothing
    /// is saved yet.
    /// </summary>
    protected int m_verticalPositionSaved = -1;


    [Space(15)]
    public KeyboardUpdateEvent onUpdate = new KeyboardUpdateEvent();
    public KeyboardSubmitEvent onSubmit = new KeyboardSubmitEvent();
    public UnityEvent onCancel = new UnityEvent();
    public KeyboardUpdateEvent onKeyPressed = new KeyboardUpdateEvent();

    public string Text => m_textInput.text;

    /// <summary>
    /// Sets the textField to which the keyboard will write to.
    /// </summary>
    /// <param name="inputTextfield"></param>
    public void SetInputText(TMP_InputField inputTextfield)
    {
        if(!inputTextfield)
        {
            Debug.LogError("[KeyboardController] input TMP_InputField 'inputTextField' is null. Do not send null parameter to this method!");
            return;
        }

        if (inputTextfield == m_textInput)
            return;            

        m_textInput = inputTextfield;

        // A new field has a different layout, so any offset saved for the old one is cleared.
        m_verticalPositionSaved = -1;
    }


	public void SetPosition(Vector3 position, Vector3 direction)
	{
        // Rotate towards user
        transform.
            RotateAround(transform.position, Vector3.up,
            Vector3.SignedAngle(transform.forward, direction, Vector3.up));

        // Set position a bit in front of user
        transform.position = position + 1.5f * transform.forward;
	}

    /// <summary>
    /// Calculates placement of the virtual keyboard in the virtual reality environment
    /// relative the position of the user.
    /// </summary>
    /// <param name="target">This should almost certainly be the <code>transform</code> of the 'PostIt' object</param>
    public void SetPositionAccordingToUser(Transform target)
    {
        //Calculate and set the keyboard's orientation based on the player's head.
        Transform head = Player.instance.headCollider.transform;
        Transform transf = transform;

        //"This is just a popup message, so it's always upright straight"
        transf.rotation = Quaternion.identity;

        //Calculates distance from player's head to virtual reality 'post-it'
        Vector3 headPos = head.position;
        // The vertical component is dropped so the keyboard turns only around the world up axis,
        // whatever the height of the target.
        Vector3 v = Vector3.ProjectOnPlane(target.position - headPos, Vector3.up);
        Vector3 forward = v.normalized; //direction from head to virtual keyboard

        //Orient the keyboard correctly according to the user. Rotates around the keyboards
        //up axis.
        transf.RotateAround(transf.position, Vector3.up,
            Vector3.SignedAngle(transf.forward, v, Vector3.up));


        //Calculates x,y,z coordinates of the virtual keyboard's new position relative to the user's
        //head.
        Vector3 d = 0.5f * forward;
        // Lowers the keyboard 0.4 units below head height and 0.5 units out along the horizontal
        // direction toward the target.
        d.y -= 0.4f;

        Vector3 ourPos = headPos + d;
        transf.position = ourPos;

        // Rotate in depth, facing lower
        Vector3 v2 = ourPos - headPos;
        // Pitch is applied around the keyboard's own right axis after the yaw, so it tilts the
        // keyboard to face back along the line toward the head.
        Vector3 rotOnZ = transf.right;

        //Rotates around the keyboards x axis.
        transf.RotateAround(ourPos, rotOnZ,
            Vector3.SignedAngle(transf.forward, v2, rotOnZ));
    }

    /// <summary>
    /// Sets listeners for calls to the keyboard.
    /// </summary>
    /// <param name="UpdateCall">Called if the keyboard wants to update an input field</param>
    /// <param name="SubmitCall">If the keyboard wants to submit input fields</param>
    /// <param name="CancelCall">If the keyboard wants to cancel</param>
    public void SetListenersForKeyboardEvents(UnityAction<string> UpdateCall, UnityAction<string> SubmitCall, UnityAction CancelCall)
    {
        // Earlier listeners, including onKeyPressed ones, are cleared so only the new caller
        // receives events.
        RemoveAllListeners();

        // Assign the calls
        onUpdate.AddListener(UpdateCall);
        onSubmit.AddListener(SubmitCall);
        onCancel.AddListener(CancelCall);
    }

    /// <summary>
    /// Removes all listeners. Useful if this keyboard is used by several scripts during
    /// its lifetime and if it should be used for a new call
    /// </summary>
    public void RemoveAllListeners()
    {
        onUpdate.RemoveAllListeners();
        onSubmit.RemoveAllListeners();
        onCancel.RemoveAllListeners();
        onKeyPressed.RemoveAllListeners();
    }

    /// <summary>
    /// Calls the onSubmit
    /// </summary>
    public void Submit()
    {
        if (m_textInput)
        {
            onSubmit.Invoke(m_textInput.text);
        }
        else
        {
            // Without a text field, listeners receive the literal "Enter" instead of typed text.
            onSubmit.Invoke("Enter");
        }
    }

    /// <summary>
    /// Deletes a character at the back and calls the onUpdate
    /// </summary>
    public void BackSpace()
    {
        if (!m_textInput)
        {
            // Without a text field, the key name is reported to listeners and no text is edited.
            onKeyPressed.Invoke("Backspace");
            return;
        }

        // Are we at the start of an empty string?
        if (m_textInput.text.Length == 0 || 
            m_textInput.selectionStringAnchorPosition - 1 < 0)
            return;

        // Delete a symbol
        if (m_textInput.selectionStringAnchorPosition == m_textInput.text.Length)
        {
            m_textInput.text = m_textInput.text.Remove(m_textInput.selectionStringAnchorPosition - 1, 1);
        }
        else
        {
            m_textInput.text =
                m_textInput.text.Remove(m_textInput.selectionStringAnchorPosition - 1, 1);                
            // When deleting inside the text, the anchor is moved back one so it stays just after
            // the character before the deleted one.
            m_textInput.selectionStringAnchorPosition--;
        }
        SetCaretVisible(m_textInput.selectionStringAnchorPosition);

        // Update
        onUpdate.Invoke(m_textInput.text);
    }

    /// <summary>
    /// Writes a letter in the inputField and calls the onUpdate 
    /// </summary>
    /// <param name="newLetter">The string that should be written</param>
    public void WriteLetter(string newLetter)
    {
        if (m_textInput)
        {
            // The anchor is advanced by the original string's length, which matches the inserted
            // string whenever ToUpper keeps the length unchanged.
            m_textInput.text = m_textInput.text.Insert(m_textInput.selectionStringAnchorPosition, 
                m_capsLocked ? newLetter.ToUpper() : newLetter);
            m_textInput.selectionStringAnchorPosition += newLetter.Length;

            ResetSavedVerticalPosition();
            SetCaretVisible(m_textInput.selectionStringAnchorPosition);

            onUpdate.Invoke(m_textInput.text);
        }

        // This is raised even without a text field, so listeners still see the key.
        onKeyPressed.Invoke(newLetter);
    }

	/// <summary>
	/// When the caret is moved vertically the closest index to the
	/// saved vertical position is calculated, but previous
	/// moves don't matter. So its better to reset this position
	/// as soon as its used.
	/// </summary>
	public void ResetSavedVerticalPosition()
	{
        m_verticalPositionSaved = -1;
	}


    private void SetCaretVisible(int pos)
	{
		if (m_textInput)
		{
            // The caret is set and the field re-activated so the caret stays shown after a button
            // press on the keyboard.
            m_textInput.caretPosition = pos;
            m_textInput.ActivateInputField();
		}	
	}

	/// <summary>
	/// Updates the position of the caret in the inputField
	/// </summary>
	public void GoLeft()
	{	
		if(m_textInput)
		{	
			ResetSavedVerticalPosition();

            m_textInput.selectionStringAnchorPosition--;

			SetCaretVisible(m_textInput.selectionStringAnchorPosition);
		}	

	}

	/// <summary>
	/// Updates the position of the caret in the inputField
	/// </summary>
	public void GoRight()
	{	
		if(m_textInput)
		{	
			ResetSavedVerticalPosition();

			m_textInput.selectionStringAnchorPosition++;

			SetCaretVisible(m_textInput.selectionStringAnchorPosition);
		}	
	}
		

	/// <summary>
	/// Moves the caret to the previous line of the text, keeping the saved
	/// horizontal position where possible.
	/// </summary>
	public void GoUp()
	{	
		if(m_textInput)
		{	
			// The saved offset is taken only on the first vertical move, so repeated up or down
			// presses keep aiming at the same horizontal offset even after passing through shorter
			// lines.
			if(m_verticalPositionSaved == -1)
				SaveVerticalPosition();

			// Line numbers come from the last layout the text component produced, so they reflect
			// the text as last rendered.
			int curLine = m_textInput.textComponent.textInfo.characterInfo[m_textInput.selectionStringAnchorPosition].lineNumber;

			if(curLine == 0)
			{
				// We are at the top line
				m_textInput.selectionStringAnchorPosition = 0;

				SetCaretVisible(m_textInput.selectionStringAnchorPosition);
				return;
			}

			// Go up
			m_textInput.selectionStringAnchorPosition =
				FindClosestVerticalCharInLine(m_textInput.textComponent.textInfo.lineInfo[curLine - 1].firstCharacterIndex);

			SetCaretVisible(m_textInput.selectionStringAnchorPosition);
		}	
	}
		
	/// <summary>
	/// Moves the caret to the next line of the text, keeping the saved
	/// horizontal position where possible.
	/// </summary>
	public void GoDown()
	{	
		if(m_textInput)
		{	
			if(m_verticalPositionSaved == -1)
				SaveVerticalPosition();

			int curLine = m_textInput.textComponent.textInfo.characterInfo[m_textInput.selectionStringAnchorPosition].lineNumber;

			if(curLine == m_textInput.textComponent.textInfo.lineCount - 1)
			{
				// We are at the bottom line
				m_textInput.selectionStringAnchorPosition = m_textInput.text.Length + 1;
				SetCaretVisible(m_textInput.selectionStringAnchorPosition);
				return;
			}

			// Go down
			m_textInput.selectionStringAnchorPosition =
				FindClosestVerticalCharInLine(m_textInput.textComponent.textInfo.lineInfo[curLine + 1].firstCharacterIndex);

			SetCaretVisible(m_textInput.selectionStringAnchorPosition);
		}	
	}

	/// <summary>
	/// Finds the closest position to the <c>m_verticalPositionSaved</c> based on a given index
	/// </summary>
	/// <param name="startIndex"></param>
	/// <returns>The string position closest to the m_verticalPositionSaved</returns>
	private int FindClosestVerticalCharInLine(int startIndex)
	{
		// Widths here come from m_defaultFont, while SaveVerticalPosition measures with the text
		// component's source font, so both offsets only agree when the two fonts share advances.
		Font f = m_defaultFont;
		CharacterInfo charInfo = new CharacterInfo();

		// Glyphs must be requested into the font texture before GetCharacterInfo can return their
		// advance values.
		f.RequestCharactersInTexture(m_textInput.text, f.fontSize, FontStyle.Normal);

		int curIndex = startIndex;
		int curPosition = 0;
		int closestDist = System.Math.Abs(m_verticalPositionSaved - curPosition);

		// Scan stops at the end of the text or at the first newline, so the result stays on the
		// target line. Because the distance is checked after adding each advance, the returned
		// index is the first character whose right edge moved away from the saved offset.
		while(curIndex < m_textInput.text.Length && m_textInput.text[curIndex] != '\n')
		{
			f.GetCharacterInfo(m_textInput.text[curIndex], out charInfo, f.fontSize);

			curPosition += charInfo.advance;

			int curDist = System.Math.Abs(m_verticalPositionSaved - curPosition);

			// Distances fall while the offset nears the saved position and rise after it, so the
			// first increase means the previous index was closest. For example, with saved 30 and
			// advances of 12, the sums 12, 24 and 36 give distances 18, 6 and 6; a tie does not
			// break, so 48 (distance 18) ends the scan.
			if(curDist > closestDist)
				break;

			// Assign the current distance as the closest, and go
			// on with the next character in the line
			closestDist = curDist;

			curIndex++;
		}

		return curIndex;
	}


	/// <summary>
	/// When we want to move up or down, we want to maintain our
	/// x position even if we move up a line that is longer than 
	/// the line we came from.
	/// </summary>
	private void SaveVerticalPosition()
	{
		Font f = m_textInput.textComponent.font.sourceFontFile;

		if(!f)
		{
			// Without a source font file no advances can be measured, so the saved offset stays at
			// -1.
			Debug.LogError($"Cannot save vertical position, the font {f} has a static sourcefile.");
			return;
		}

		CharacterInfo charInfo = new CharacterInfo();

		f.RequestCharactersInTexture(m_textInput.text, f.fontSize, FontStyle.Normal);


		// Sum of glyph advances from the start of the caret's line up to the caret, in font units,
		// used later as the target offset for vertical moves.
		int sum = 0;
		int curIndex = m_textInput.selectionStringAnchorPosition;
		int curLine = m_textInput.textComponent.textInfo.characterInfo[curIndex].lineNumber;

		// Start at the beginning of the current line
		for(int i = m_textInput.textComponent.textInfo.lineInfo[curLine].firstCharacterIndex; i < curIndex; i++)
		{
			f.GetCharacterInfo(m_textInput.text[i], out charInfo, f.fontSize);
			sum += charInfo.advance;
		}

		m_verticalPositionSaved = sum;
	}

    /// <summary>
    /// Adds a new line to the textInput
    /// </summary>
    public void NewLine()
	{
        if (m_textInput)
        {
            m_textInput.text = m_textInput.text.Insert(m_textInput.selectionStringAnchorPosition, "\n");
            m_textInput.selectionStringAnchorPosition++;
            // The inserted newline changes the line layout, so the saved offset is cleared.
            m_verticalPositionSaved = -1;

            SetCaretVisible(m_textInput.selectionStringAnchorPosition);
        }
    }

    /// <summary>
    /// Activates the input field unless it is already focused.
    /// </summary>
    public void Activate()
	{
	    // The field is activated only when it exists and is not already focused.
	    if(!m_textInput || m_textInput.isFocused) return;
	    
	    m_textInput.ActivateInputField();
	}

	/// <summary>
	/// Sets the intial text, and moves to the end of the text. 
	/// </summary>
	/// <param name="text"></param>
	public void InitializeText(string text)
	{
		m_textInput.text = text;

		// The text is assigned first so that MoveTextEnd puts the caret after the new content.
		m_textInput.MoveTextEnd(false);
	}

}
