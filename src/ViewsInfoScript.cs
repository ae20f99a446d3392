/*
 * Shows a view's stored info text in a panel and lets the user edit and save it when the view
 * allows editing. SetInfoPath loads the text from the settings file at a path, and SetInfoText
 * renders it, using a placeholder when it is empty. EditClicked swaps the scroll view for an input
 * field; on the second press, EndEdit renders the edited text and writes it back to the same file.
 * On mobile, selecting the field schedules MoveInputFieldUp to resize the panel above the
 * keyboard, and EndEdit restores the size it saved.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ViewsInfoScript : PanelScript
{
    public Text textField;
    public TMP_InputField inputField;
    public Button editBtn;
    public Text editBtnText;
    public GameObject scrollview;
    /// <summary>
    /// Shown, italic and centred, whenever the text is empty; it is never copied into the input
    /// field, so it cannot be saved as real text.
    /// </summary>
    private string placeholderStr = "No informational text has been set for this view.\n\nTap Edit to add text.";

    private bool _editable;
    private bool _editing;
    private bool _hasDescription;
    private string _infoPath;
    /// <summary>
    /// Panel layout captured on the first MoveInputFieldUp of an edit and restored by EndEdit while
    /// _movedUp is true.
    /// </summary>
    private Vector2 _oldAnchoredPosition;
    private Vector2 _oldSizeDelta;
    private bool _movedUp;

    private static float LeftSafeInset()
    {
        return 0;
    }

    private static float RightSafeInset()
    {
        return 0;
    }

    // EDIT / CANCEL / SAVE BUTTON PRESSED

    public void EditClicked()
    {
        if (!_editing)
        {
            _editing = true;
            editBtnText.text = "End Edit";
            scrollview.SetActive(false);
            // The placeholder is not real text, so an empty description starts the input empty.
            if (_hasDescription)
            {
                inputField.text = textField.text;
            }
            else
            {
                inputField.text = "";
            }
            inputField.gameObject.SetActive(true);
            inputField.ActivateInputField();
            inputField.caretPosition = 0;
            inputField.Select();
        }
        else
        {
            _editing = false;
            EndEdit();
        }
    }

    public void EndEdit()
    {
        Debug.Log("EndEdit");
        editBtnText.text = "Edit";
        _editing = false;
        inputField.gameObject.SetActive(false);
        SetInfoText(inputField.text, _editable);
        scrollview.SetActive(true);

        // Reading the file before assigning infoStr keeps the file's other settings when it is
        // written back to _infoPath, the path set by SetInfoPath.
        SettingsMgr settingsMgr = new SettingsMgr();
        settingsMgr.ReadFromFile(_infoPath, false);
        settingsMgr.values.infoStr = inputField.text;
        settingsMgr.WriteToFile(_infoPath);

        // Restores the size and position saved by MoveInputFieldUp, if it ran; a pending move is
        // cancelled.
        CancelInvoke("MoveInputFieldUp");
        if (Utility.IsMobile() && _movedUp)
        {
			RectTransform r = GetComponent<RectTransform>();
			r.anchoredPosition = _oldAnchoredPosition;
			r.sizeDelta = _oldSizeDelta;
			_movedUp = false;
        }
    }

    public void InputFieldSelected()
    {
        Debug.Log("InputFieldSelected");

        if (_editing)
        {
            if (Utility.IsMobile())
            {
                Invoke("MoveInputFieldUp", 0.5f);
            }
        }
    }

    private void MoveInputFieldUp()
    {
        float screenScale = OurGalaxy.instance.ScreenScale;
        RectTransform r = GetComponent<RectTransform>();
        int keyboardHeight = Utility.GetKeyboardHeight(false);
        // Only the first move saves the layout, so a second call before EndEdit does not overwrite
        // the original with the already moved one.
        if (!_movedUp)
        {
            _oldAnchoredPosition = r.anchoredPosition;
            _oldSizeDelta = r.sizeDelta;
            _movedUp = true;
        }
        Vector2 position = r.anchoredPosition;
        Vector2 size = r.sizeDelta;

        float leftInset = 0;
        float rightInset = 0;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            leftInset = LeftSafeInset() * screenScale;
            rightInset = RightSafeInset() * screenScale;
        }

        // Example: screenScale 2, a 1080 by 1920 screen and a 600 high keyboard give y 300, width
        // 540 and height (1920 - 600 - 20) / 2 = 650; both insets are 0 because the inset methods
        // return 0.
        position.x = leftInset;
        position.y = keyboardHeight / screenScale;
        size.x = (Screen.width / screenScale) - leftInset - rightInset;
        size.y = ((Screen.height - keyboardHeight - 20) / screenScale); // 20 is just a fudge factor
        r.anchoredPosition = position;
        r.sizeDelta = size;
    }

    // SET INFO PATH AND TEXT

    public void SetInfoPath(string path, bool editable)
    {
        _infoPath = path;
        _editable = editable;
        SettingsMgr mgr = new SettingsMgr();
        mgr.ReadFromFile(_infoPath, false);
        string str = mgr.values.infoStr;
        SetInfoText(str, editable);
    }

    public void SetInfoText(string text, bool editable)
    {
        // text must not be null, since Length is read; _hasDescription also decides what
        // EditClicked copies into the input field.
        _hasDescription = text.Length > 0;
        if (_hasDescription)
        {
            textField.text = text;
            textField.alignment = TextAnchor.UpperLeft;
            textField.fontStyle = FontStyle.Normal;
        }
        else
        {
            textField.text = placeholderStr;
            textField.alignment = TextAnchor.UpperCenter;
            textField.fontStyle = FontStyle.Italic;
        }
        editBtn.gameObject.SetActive(editable);
    }

    public void SetTitle(string title)
    {
        titleObj.GetComponent<Text>().text = title;
    }
}
