/*
 * Shows a finished search as a scrolling list of cells and lets the user act on the results.
 * SetSearchResults keeps the whole list but builds at most 200 cells. Each cell is tagged with its
 * list position, so CellClicked can look the object up again and open an info panel for it. The
 * add, replace and remove buttons pass the entire list, including any rows beyond the first 200,
 * to OurGalaxy and then call PopModalTo(null).
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SearchResultsPanelScript : PanelScript, IClickedDelegate
{
    /// <summary>
    /// Indexed by Utility.DSOIndex, so that method's results must stay within these nine entries,
    /// in this order.
    /// </summary>
    private static readonly string[] SpritePaths = {
        "Images/IMG_Star", "Images/IMG_OBAssoc", "Images/IMG_OpenCluster", "Images/IMG_DiffuseNebula_E", "Images/IMG_DiffuseNebula_R", "Images/IMG_DiffuseNebula_E+R",
        "Images/IMG_PlanetaryNebula", "Images/IMG_GlobularCluster", "Images/IMG_Galaxy"
    };

    public Text panelTitle;
    public GameObject scrollViewContent;
    public GameObject dsoTableCellPrefab;
    public GameObject objectInfoPanelPrefab;

    private List<DSO> _searchResults = new List<DSO>();

    public void SetSearchResults(List<DSO> results)
    {
        _searchResults = results;

        int MAX_ENTRIES = 200;
        int count = _searchResults.Count;
        string title = string.Format("{0} Objects Found", _searchResults.Count);
        if (_searchResults.Count > MAX_ENTRIES)
        {
            count = MAX_ENTRIES;
            title += string.Format("\n<size=24>(First {0} displayed)</size>", MAX_ENTRIES);
        }
        panelTitle.text = title;

        for (int i = 0; i < count; i++)
        { 
            DSO dso = _searchResults[i];
            GameObject cell = Instantiate(dsoTableCellPrefab, scrollViewContent.transform, false);
            DSOCellScript script = cell.GetComponent<DSOCellScript>();
            int index = Utility.DSOIndex(dso);
            script.dsoImage.sprite = Resources.Load<Sprite>(SpritePaths[index]);
            // Shows the name component that matched the search, or DisplayName when the search
            // string was empty.
            if (dso.SearchNameIndex < 0)
            {
                script.mainText.text = dso.DisplayName;
            }
            else
            {
                script.mainText.text = dso.NameComps[dso.SearchNameIndex];
            }
            script.detailText.text = dso.DetailText;
            // The cell gets this panel's GameObject as its click delegate and its row number,
            // which CellClicked uses as an index into _searchResults.
            script.clickedDelegate = gameObject;
            script.index = i;

            Utility.ColorizeForNightVision(cell);
        }
    }

    public void AddAllClicked()
    {
        OurGalaxy.instance.ShowDSOs(_searchResults);
        OurGalaxy.instance.PopModalTo(null);
    }

    public void ReplaceAllClicked()
    {
        OurGalaxy.instance.ReplaceDSOs(_searchResults);
        OurGalaxy.instance.PopModalTo(null);
    }

    public void RemoveAllClicked()
    {
        OurGalaxy.instance.RemoveDSOs(_searchResults);
        OurGalaxy.instance.PopModalTo(null);
    }

    public override void CellClicked(GameObject cell)
    {
        int index = cell.GetComponent<DSOCellScript>().index;

        // Open up an info panel for that DSO
        GameObject infoPanelObj = Instantiate(objectInfoPanelPrefab);

        ObjectInfoScript infoPanelScript = infoPanelObj.GetComponent<ObjectInfoScript>();
        DSO dso = _searchResults[index];
        // Only visible objects are selected in the scene; hidden ones still get an info panel.
        if (dso.Visible)
        {
            OurGalaxy.instance.SelectDSO(dso);
        }

        infoPanelScript.currentDSO = dso;
        infoPanelScript.ShowBackButton(true);
        OurGalaxy.instance.PushModal(infoPanelObj);
    }
}
