using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ViewsConstellationsScript : ViewsScript
{
    public GameObject scrollViewContent;
    public GameObject tableCellPrefab;
    
    public void Start()
    {
        string[] constellationNames = ConstellationData.ConstellationNames;
        for (var i = 0; i < constellationNames.Length; i++)
        {
            // One cell is made per constellation name. The cell index is the same as the array
            // index, and CellClicked and ShowInfoForCell look the name up again by that index.
            GameObject constellationCell = Instantiate(tableCellPrefab, scrollViewContent.transform, true);
            ConstellationsCellScript script = constellationCell.GetComponent<ConstellationsCellScript>();
            script.mainText.text = constellationNames[i];
            script.viewsConstellationScript = this;
            script.clickedDelegate = this.gameObject;
            script.index = i;

            if (Utility.NightVision)
            {
                Utility.ColorizeForNightVision(constellationCell);
            }
        }
    }

    public override void CellClicked(GameObject cell)
    {
        OurGalaxy ourGalaxy = OurGalaxy.instance;
        int index = cell.GetComponent<ConstellationsCellScript>().index;
            
        // Show stars from that constellation
        SearchParameters parms = new SearchParameters();
        parms.objectTypes = DSO.StarTypes;
        // Need the abbreviation for the constellation
        string constellationName = ConstellationData.ConstellationNames[index];
        string constellationAbbr = ConstellationData.AbbreviationForConstellation(constellationName);
        parms.constellationAbbr = constellationAbbr;
        List<DSO> searchResults = Search.DoSearch(parms);
            
        // Filter out Toliman, because it's a big nearby star which makes ordering it
        // correctly along the Z axis tricky, and it sits in front of the rest of the
        // stars.  I want the nearby stars to be far away instead, as if they're all
        // on a big celestial sphere.
        if (constellationName == "Centaurus")
        {
            // The loop breaks straight after Remove, so the list is never changed while it is
            // still being enumerated.
            foreach (DSO dso in searchResults)
            {
                if (dso.NameComps.Contains("Toliman"))
                {
                    searchResults.Remove(dso);
                    break;
                }
            }
        }
            
        ShowSearchResults(searchResults);
            
        // Set settings so that the brightest of these stars are labeled
        OurGalaxy.settingsMgr.values.labelBrightStars = true;
        // The limit of 4 matches the "brighter than 4th magnitude" wording in the info panel.
        OurGalaxy.settingsMgr.values.labelBrightStarsLimit = 4;
        ourGalaxy.UpdateDSOLabels(DSO.StarTypes);
            
        ourGalaxy.AskForReview();
    }

    public void ShowInfoForCell(ConstellationsCellScript cellScript)
    {
        // Get View Info panel for this scene
        GameObject viewsInfoPanel = Instantiate(viewsInfoPanelPrefab);
        ViewsInfoScript viewsInfoScript = viewsInfoPanel.GetComponent<ViewsInfoScript>();
        
        // Set title
        string constellationName = ConstellationData.ConstellationNames[cellScript.index];
        viewsInfoScript.SetTitle(constellationName);
        
        // Set info text
        string infoText = "This view positions you 2,000 light-years from the Earth, showing stars" +
                          " in the constellation " + constellationName +
                          ".  Stars brighter than 4th magnitude are labeled." +
                          "\n\nIf you pan until the Sun is in the middle of the stars and then zoom in" +
                          " closer until the Sun disappears, you should see the constellation as it" +
                          " appears from Earth.";
        viewsInfoScript.SetInfoText(infoText, false);
        
        // Go
        OurGalaxy.instance.PushModal(viewsInfoPanel);
    }
    
    private void ShowSearchResults(List<DSO> searchResults)
    {
        OurGalaxy ourGalaxy = OurGalaxy.instance;
        SettingsValues values = new SettingsValues();
        values.showAxes = true;
        // This puts the camera about 2,000 light-years from the Sun, as the info panel describes,
        // and aims it at the Sun.
        values.SetCameraPosition(-26313.918f, -1944.3452f, -483.80627f);
        values.SetTargetPositionFrom(ourGalaxy.sunObj);
        ourGalaxy.Show(searchResults, values, true);
        ourGalaxy.SelectDSO(Database.sunDSO);
        ourGalaxy.PopModalTo(null);
    }
}
