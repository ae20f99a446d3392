/*
 * Shows every OB association found by Search in the galaxy scene, from a camera near sunObj with
 * deep-sky labels limited to 20.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class ViewsOBAssocScript : ViewsScript
{
    /// <summary>
    /// Only index 0 has a view; any cell with a CellScript still reaches AskForReview, whatever its
    /// index.
    /// </summary>
    public override void CellClicked(GameObject cell)
    {
        CellScript cs = cell.GetComponent<CellScript>();
        if (cs != null)
            {
            if (cs.index == 0)
            {
                ShowAllOBAssociations();
            }
            OurGalaxy.instance.AskForReview();
        }
    }

    /// <summary>
    /// The camera is aimed at sunObj with the up vector set, and true is passed as the third Show
    /// argument.
    /// </summary>
    private void ShowSearchResults(List<DSO> searchResults)
    {
        OurGalaxy ourGalaxy = OurGalaxy.instance;
        SettingsValues values = new SettingsValues();
        values.labelDeepSky = true;
        values.labelDeepSkyLimit = 20;
        values.SetCameraPosition(-26500.002f, 0, -26402.604f);
        values.SetCameraUpPosition(Vector3.up);
        values.SetTargetPositionFrom(ourGalaxy.sunObj);
        ourGalaxy.Show(searchResults, values, true);
        ourGalaxy.PopModalTo(null);
    }

    // ALL OB ASSOCIATIONS

    public void ShowAllOBAssociations()
    {
        SearchParameters parms = new SearchParameters();
        parms.objectTypes = new int[] { (int)Database.ObjectTypes.OBAssociation };
        List<DSO> searchResults = Search.DoSearch(parms);
        ShowSearchResults(searchResults);
    }

    public void ShowAllOBAssociationsInfo()
    {
        ShowInfoPanel("All OB Associations", "Info/Builtin/OBAssociations/AllOBAssociations");
    }
}
