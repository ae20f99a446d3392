using System.IO;
using UnityEngine;

/// <summary>
/// Base of the views panels: opens a view's info panel, whose text the user may edit and which is
/// kept in a file under persistentDataPath.
/// </summary>
public class ViewsScript : PanelScript
{
    public GameObject viewsInfoPanelPrefab;

    public void ShowInfoPanel(string title, string path)
    {
        GameObject viewsInfoPanel = Instantiate(viewsInfoPanelPrefab);
        ViewsInfoScript viewsInfoScript = viewsInfoPanel.GetComponent<ViewsInfoScript>();
        viewsInfoScript.SetTitle(title);
        viewsInfoScript.SetInfoPath(Path.Combine(Application.persistentDataPath, path + OurGalaxy.OUR_GALAXY_FILE_EXTENSION), true);

        OurGalaxy.instance.PushModal(viewsInfoPanel);
    }
}
