/*
 * Lists open clusters from the deep-sky database in five ways chosen by a clicked cell's index:
 * all of them, by age through Search parameters, and by metallicity through a scan of
 * Database.DeepSkyObjects. Every list goes through ShowSearchResults. ShowSearchResults places the
 * camera relative to sunObj at a distance that depends on screen size, and then calls
 * PopModalTo(null).
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class ViewsOpenClustersScript : ViewsScript
{
    /// <summary>
    /// Indexes 0 to 4 pick a view; other indexes show nothing but still reach AskForReview, and
    /// cells without a CellScript are ignored.
    /// </summary>
    public override void CellClicked(GameObject cell)
    {
        CellScript cs = cell.GetComponent<CellScript>();
        if (cs != null)
        {
            switch (cs.index)
            {
                case 0: ShowAllOpenClusters(); break;
                case 1: ShowYoungOpenClusters(); break;
                case 2: ShowOldOpenClusters(); break;
                case 3: ShowHighMetallicityClusters(); break;
                case 4: ShowLowMetallicityClusters(); break;
            }
            OurGalaxy.instance.AskForReview();
        }
    }

    private void ShowSearchResults(List<DSO> searchResults)
    {
        OurGalaxy ourGalaxy = OurGalaxy.instance;
        SettingsValues values = new SettingsValues();
        // The value named z is passed as the second, y, coordinate; small screens get -70000 and
        // others -95000, while x follows sunObj's x and the last coordinate is 0.
        float z = Utility.IsSmallScreen() ? -70000 : -95000;
		values.SetCameraPosition(ourGalaxy.sunObj.transform.position.x, z, 0);
        values.SetTargetPositionFrom(ourGalaxy.sunObj);
        ourGalaxy.Show(searchResults, values, true);
        ourGalaxy.PopModalTo(null);
    }

    // ALL OPEN CLUSTERS

    public void ShowAllOpenClusters()
    {
        SearchParameters parms = new SearchParameters();
        parms.objectTypes = new int[] { (int)Database.ObjectTypes.OpenCluster };
        List<DSO> searchResults = Search.DoSearch(parms);
        ShowSearchResults(searchResults);
    }

    public void ShowAllOpenClustersInfo()
    {
        ShowInfoPanel("All Open Clusters", "Info/Builtin/OpenClusters/AllOpenClusters");
    }

    // YOUNG OPEN CLUSTERS

    public void ShowYoungOpenClusters()
    {
        SearchParameters parms = new SearchParameters();
        parms.objectTypes = new int[] { (int)Database.ObjectTypes.OpenCluster };
        // Age limits are passed to Search; this view uses at most 100 and the old view at least
        // 2000 million years.
        parms.maxAge = 100;
        List<DSO> searchResults = Search.DoSearch(parms);
        ShowSearchResults(searchResults);
    }

    public void ShowYoungOpenClustersInfo()
    {
        ShowInfoPanel("Young Open Clusters", "Info/Builtin/OpenClusters/YoungOpenClusters");
    }

    // OLD OPEN CLUSTERS

    public void ShowOldOpenClusters()
    {
        SearchParameters parms = new SearchParameters();
        parms.objectTypes = new int[] { (int)Database.ObjectTypes.OpenCluster };
        parms.minAge = 2000;
        List<DSO> searchResults = Search.DoSearch(parms);
        ShowSearchResults(searchResults);
    }

    public void ShowOldOpenClustersInfo()
    {
        ShowInfoPanel("Old Open Clusters", "Info/Builtin/OpenClusters/OldOpenClusters");
    }

    // HIGH METALLICITY OPEN CLUSTERS

    public void ShowHighMetallicityClusters()
    {
        List<DSO> DSOsHigh = new List<DSO>();
        foreach (DSO dso in Database.DeepSkyObjects)
        {
            // The split at 0 puts a cluster with Metallicity exactly 0 in this high list; entries
            // with Metallicity 1000 fall in neither list.
            if (dso.Type == (int)Database.ObjectTypes.OpenCluster && dso.Metallicity != 1000 && dso.Metallicity >= 0)
            {
                DSOsHigh.Add(dso);
            }
        }
        ShowSearchResults(DSOsHigh);
    }

    public void ShowHighMetallicityClustersInfo()
    {
        ShowInfoPanel("High Metallicity Clusters", "Info/Builtin/OpenClusters/HighMetallicityClusters");
    }

    // LOW METALLICITY OPEN CLUSTERS

    public void ShowLowMetallicityClusters()
    {
        List<DSO> DSOsLow = new List<DSO>();
        foreach (DSO dso in Database.DeepSkyObjects)
        {
            // Must stay the complement of the high test, so each open cluster with a Metallicity
            // other than 1000 appears in exactly one of the two lists.
            if (dso.Type == (int)Database.ObjectTypes.OpenCluster && dso.Metallicity != 1000 && dso.Metallicity < 0)
            {
                DSOsLow.Add(dso);
            }
        }
        ShowSearchResults(DSOsLow);
    }

    public void ShowLowMetallicityClustersInfo()
    {
        ShowInfoPanel("Low Metallicity Clusters", "Info/Builtin/OpenClusters/LowMetallicityClusters");
    }
}
