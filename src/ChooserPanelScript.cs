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
        CellScript cellScript = cell.GetComponent<CellScript>();
        if (cellScript != null && cellScript.index >= 0 && cellScript.index < panelPrefabs.Count)
        {
            GameObject panel = Instantiate(panelPrefabs[cellScript.index]);
            OurGalaxy.instance.PushModal(panel);
        }
    }
}
