using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of sub-panels (the views chooser, the menu chooser): a cell's index picks the prefab
/// that is opened on top.
/// </summary>
public class ChooserPanelScript : PanelScript
{
    public List<GameObject> panelPrefabs;

    public override void CellClicked(GameObject cell)
    {
        GameObject panel = Instantiate(panelPrefabs[cell.GetComponent<CellScript>().index]);
        OurGalaxy.instance.PushModal(panel);
    }
}
