/*
 * Lists globular clusters from the deep-sky database in five ways, chosen by the index of a
 * clicked cell, and shows each list in the galaxy scene from one fixed camera set-up. Each Show
 * method builds a list of DSO objects, either through Search or by scanning
 * Database.DeepSkyObjects, and passes it to ShowSearchResults. ShowSearchResults hands the list to
 * OurGalaxy.Show and then calls PopModalTo(null). The core-collapsed view looks up the
 * collapsedCore names, and the non-core-collapsed view takes all globulars and removes what that
 * same lookup finds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class ViewsGlobularClustersScript : ViewsScript
{
    private OurGalaxy _ourGalaxy;
    private SettingsMgr _settingsMgr;
    /// <summary>
    /// Names looked up by FindObjectsByName for the core-collapsed view; the non-core-collapsed
    /// view removes the same lookup's results from the full globular list, so editing this list
    /// changes both views.
    /// </summary>
    private string[] collapsedCore = { "NGC 362", "NGC 1904", "NGC 5946", "NGC 6256", "NGC 6266", "NGC 6284", "NGC 6293", "NGC 6325",
                                       "NGC 6342", "NGC 6355", "NGC 6380", "NGC 6397", "NGC 6453", "NGC 6522", "NGC 6541", "NGC 6544",
                                       "NGC 6558", "NGC 6624", "NGC 6642", "NGC 6681", "NGC 6723", "NGC 6752", "NGC 7078", "NGC 7099",
                                       "Terzan 1", "Terzan 2", "Terzan 6", "Terzan 9", "HP 1" };

    /// <summary>
    /// Caches the OurGalaxy instance; CellClicked and ShowSearchResults use _ourGalaxy, so Start
    /// must have run before a cell is clicked.
    /// </summary>
    public void  Start()
    {
        _ourGalaxy = OurGalaxy.instance;
        _settingsMgr = OurGalaxy.settingsMgr;
    }

    /// <summary>
    /// Cells without a CellScript are ignored; indexes 0 to 4 pick a view, and any other index
    /// shows nothing but still reaches AskForReview.
    /// </summary>
    public override void CellClicked(GameObject cell)
    {
        CellScript cs = cell.GetComponent<CellScript>();
        if (cs != null)
        {
            switch (cs.index)
            {
                case 0: ShowAllGlobularClusters(); break;
                case 1: ShowHighMetallicityGlobulars(); break;
                case 2: ShowLowMetallicityGlobulars(); break;
                case 3: ShowCoreCollapsedGlobulars(); break;
                case 4: ShowNonCoreCollapsedGlobulars(); break;
            }
            _ourGalaxy.AskForReview();
        }
    }

    public void ShowAllGlobularClusters()
    {
        SearchParameters parms = new SearchParameters();
        parms.objectTypes = new int[] { (int)Database.ObjectTypes.GlobularCluster };
        List<DSO> searchResults = Search.DoSearch(parms);
        ShowSearchResults(searchResults);

        // After the list is shown, every result whose NameComps contains "NGC 6205" is passed to
        // SelectDSO.
        foreach (DSO dso in searchResults)
        {
            if (dso.NameComps.Contains("NGC 6205"))
            {
                _ourGalaxy.SelectDSO(dso);
            }
        }
    }

    public void ShowAllGlobularClustersInfo()
    {
        ShowInfoPanel("All Globular Clusters", "Info/Builtin/GlobularClusters/AllGlobulars");
    }

    public void ShowHighMetallicityGlobulars()
    {
        List<DSO> DSOsHigh = new List<DSO>();
        foreach (DSO dso in Database.DeepSkyObjects)
        {
            // The split at -0.8 sends a cluster at exactly -0.8 to this high list and one at -0.81
            // to the low list; entries with Metallicity 1000 go to neither list.
            if (dso.Type == (int)Database.ObjectTypes.GlobularCluster && dso.Metallicity != 1000 && dso.Metallicity >= -0.8)
            {
                DSOsHigh.Add(dso);
            }
        }
        ShowSearchResults(DSOsHigh);
    }

    public void ShowHighMetallicityGlobularsInfo()
    {
        ShowInfoPanel("High Metallicity Globulars", "Info/Builtin/GlobularClusters/HighMetallicityGlobulars");
    }

    public void ShowLowMetallicityGlobulars()
    {
        List<DSO> DSOsLow = new List<DSO>();
        foreach (DSO dso in Database.DeepSkyObjects)
        {
            // Must stay the complement of the high test, so each globular with a Metallicity other
            // than 1000 lands in exactly one of the two lists.
            if (dso.Type == (int)Database.ObjectTypes.GlobularCluster && dso.Metallicity != 1000 && dso.Metallicity < -0.8)
            {
                DSOsLow.Add(dso);
            }
        }
        ShowSearchResults(DSOsLow);
    }

    public void ShowLowMetallicityGlobularsInfo()
    {
        ShowInfoPanel("Low Metallicity Globulars", "Info/Builtin/GlobularClusters/LowMetallicityGlobulars");
    }

    public void ShowCoreCollapsedGlobulars()
    {
        List<DSO> searchResults = Search.FindObjectsByName(collapsedCore);
        ShowSearchResults(searchResults);
    }

    public void ShowCoreCollapsedGlobularsInfo()
    {
        ShowInfoPanel("Core-Collapsed Globulars", "Info/Builtin/GlobularClusters/CoreCollapsedGlobulars");
    }

    public void ShowNonCoreCollapsedGlobulars()
    {
        SearchParameters parms = new SearchParameters();
        parms.objectTypes = new int[] { (int)Database.ObjectTypes.GlobularCluster };
        List<DSO> searchResults = Search.DoSearch(parms);

        List<DSO> collapsed = Search.FindObjectsByName(collapsedCore);
        foreach (DSO c in collapsed)
        {
            // Removing at i shifts later entries down, so the loop stops at the first match; each
            // object returned by the name lookup removes at most one entry, found through Equals.
            for (int i = 0; i < searchResults.Count; i++)
            {
                DSO d = searchResults[i];
                if (c.Equals(d))
                {
                    searchResults.RemoveAt(i);
                    break;
                }
            }
        }

        ShowSearchResults(searchResults);
    }

    public void ShowNonCoreCollapsedGlobularsInfo()
    {
        ShowInfoPanel("Non Core-Collapsed Globulars", "Info/Builtin/GlobularClusters/NonCoreCollapsedGlobulars");
    }

    // SHOW SEARCH RESULTS

    private void ShowSearchResults(List<DSO> searchResults)
    {
        SettingsValues values = new SettingsValues();
        values.preferCommonNames = false;
        // Every globular view uses this one camera position, aimed at galaxyObj, with common names
        // not preferred and true as the third Show argument.
        values.SetCameraPosition(0, -190000, -5000);
        values.SetTargetPositionFrom(_ourGalaxy.galaxyObj);
        _ourGalaxy.Show(searchResults, values, true);
        _ourGalaxy.PopModalTo(null);
    }
}
