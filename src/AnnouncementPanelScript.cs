using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The server's announcement: a title, a message, an OK button that closes the panel and an
/// action button that opens the announcement's URL and closes the panel.
/// </summary>
public class AnnouncementPanelScript : MonoBehaviour
{
    public Text titleText;
    public Text messageText;
    public Text okButtonText;
    public Text actionButtonText;

    private string _actionUrl;

    public void SetValues(string title, string message, string okTitle, string actionTitle, string actionUrl)
    {
        titleText.text = title;
        messageText.text = message;
        okButtonText.text = okTitle.Length > 0 ? okTitle : "OK";
        actionButtonText.text = actionTitle;
        _actionUrl = actionUrl;
    }

    public void OKClicked()
    {
        Destroy(gameObject);
    }

    public void ActionClicked()
    {
        if (!string.IsNullOrEmpty(_actionUrl))
        {
            Application.OpenURL(_actionUrl);
        }
        Destroy(gameObject);
    }
}
