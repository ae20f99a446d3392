/*
 * Builds the diffuse-nebula views. CellClicked maps a cell index 0–3 to a view; each view searches
 * for diffuse nebulae, keeps only those whose NebulaTypeStr matches its subtype (the all view
 * keeps every result), shows them through one shared camera setup and then sets up labels. Start
 * caches the galaxy instance and settings manager that every view uses, so it has to run before
 * any cell is clicked. The matching Info methods open an explanatory panel through the inherited
 * ShowInfoPanel, passing a title and a resource path.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ViewsDiffuseNebulaeScript : ViewsScript
{
    /// <summary>
    /// Null until Start assigns them.
    /// </summary>
    private OurGalaxy _ourGalaxy;
    private SettingsMgr _settingsMgr;
    
    public void Start()
    {
        _ourGalaxy = OurGalaxy.instance;
        _settingsMgr = OurGalaxy.settingsMgr;
    }

    public override void CellClicked(GameObject cell)
    {
        CellScript cellScript = cell.GetComponent<CellScript>();
        if (cellScript != null)
        {
            // An index outside 0–3 shows no view, but AskForReview is still called.
            switch (cellScript.index)
            {
                case 0:
                    ShowAllDiffuseNebulae();
                    break;
                case 1:
                    ShowEmissionNebulae();
                    break;
                case 2:
                    ShowReflectionNebulae();
                    break;
                case 3:
                    ShowEmissionPlusReflectionNebulae();
                    break;
            }
            
            _ourGalaxy.AskForReview();
        }
    }
    
    public void ShowAllDiffuseNebulae()
    {
        SearchParameters parms = new SearchParameters();
        // The kind of a diffuse nebula is told apart by NebulaTypeStr.
        parms.objectTypes = new[] { (int)Database.ObjectTypes.DiffuseNebula };
        List<DSO> searchResults = Search.DoSearch(parms);
        ShowSearchResults(searchResults);
        
        // Deep-sky labels are enabled with a limit of 7 on the shared settings values, and then
        // labels are refreshed for the diffuse nebula type only.
        _settingsMgr.values.labelDeepSky = true;
        _settingsMgr.values.labelDeepSkyLimit = 7;
        _ourGalaxy.UpdateDSOLabels(new[] { (int)Database.ObjectTypes.DiffuseNebula });
    }
    
    public void ShowAllDiffuseNebulaeInfo()
    {
        ShowInfoPanel("All Diffuse Nebulae", "Info/Builtin/DiffuseNebulae/AllNebulae");
    }
    
    public void ShowEmissionNebulae()
    {
        SearchParameters parms = new SearchParameters();
        parms.objectTypes = new[] { (int)Database.ObjectTypes.DiffuseNebula };
        // The filter loops below walk backward, so RemoveAt never shifts an entry that has not
        // been checked yet; a forward loop would skip the element after each removal.
        List<DSO> searchResults = Search.DoSearch(parms);
        // Remove ones that aren't emission nebulae
        for (int i = searchResults.Count-1; i >= 0; i--)
        {
            // The match is exact, so an entry typed "E+R" is dropped here and appears only in the
            // combined view.
            if (searchResults[i].NebulaTypeStr != "E")
            {
                searchResults.RemoveAt(i);
            }
        }
        ShowSearchResults(searchResults);
        
        _settingsMgr.values.labelDeepSky = true;
        _settingsMgr.values.labelDeepSkyLimit = 7;
        _ourGalaxy.UpdateDSOLabels(new[] { (int)Database.ObjectTypes.DiffuseNebula });
    }
    
    public void ShowEmissionNebulaeInfo()
    {
        ShowInfoPanel("Emission Nebulae", "Info/Builtin/DiffuseNebulae/EmissionNebulae");
    }
    
    public void ShowReflectionNebulae()
    {
        SearchParameters parms = new SearchParameters();
        parms.objectTypes = new[] { (int)Database.ObjectTypes.DiffuseNebula };
        List<DSO> searchResults = Search.DoSearch(parms);
        // Remove ones that aren't reflection nebulae
        for (int i = searchResults.Count-1; i >= 0; i--)
        {
            // Keeps only entries whose type string is exactly "R".
            if (searchResults[i].NebulaTypeStr != "R")
            {
                searchResults.RemoveAt(i);
            }
        }
        ShowSearchResults(searchResults);
        
        // If these ever scroll off screen, you look for them in the wrong place and conclude
        // they weren't loaded.
        foreach (DSO dso in searchResults)
        {
            // Unlike the other three views, this one leaves the deep-sky label settings alone and
            // labels just these three named objects, marking each as ManuallyLabeled.
            if (dso.NameComps.Contains("NGC 1435") || dso.NameComps.Contains("IC 4604") ||
                dso.NameComps.Contains("NGC 6974"))
            {
                _ourGalaxy.LabelDSO(dso, true);
                dso.ManuallyLabeled = true;
            }
        }
    }
    
    public void ShowReflectionNebulaeInfo()
    {
        ShowInfoPanel("Reflection Nebulae", "Info/Builtin/DiffuseNebulae/ReflectionNebulae");
    }

    public void ShowEmissionPlusReflectionNebulae()
    {
        SearchParameters parms = new SearchParameters();
        parms.objectTypes = new[] { (int)Database.ObjectTypes.DiffuseNebula };
        List<DSO> searchResults = Search.DoSearch(parms);
        
        // Remove ones that aren't emission and/or reflection
        for (int i = searchResults.Count-1; i >= 0; i--)
        {
            // Keeps only the exact string "E+R"; plain "E" and plain "R" entries are removed.
            if (searchResults[i].NebulaTypeStr != "E+R")
            {
                searchResults.RemoveAt(i);
            }
        }
        
        ShowSearchResults(searchResults);
        _settingsMgr.values.labelDeepSky = true;
        _settingsMgr.values.labelDeepSkyLimit = 7;
        _ourGalaxy.UpdateDSOLabels(new[] { (int)Database.ObjectTypes.DiffuseNebula });
    }
    
    public void ShowEmissionPlusReflectionNebulaeInfo()
    {
        ShowInfoPanel("Emission+Reflection Nebulae", "Info/Builtin/DiffuseNebulae/Emission+ReflectionNebulae");
    }
    
    /// <summary>
    /// Shared by all four views. It puts the camera at a fixed position aimed at the Sun object,
    /// shows the results, selects the Sun's entry and pops modals down to none. The steps run in
    /// that order, so selection happens after the new results are shown.
    /// </summary>
    private void ShowSearchResults(List<DSO> searchResults)
    {
        SettingsValues values = new SettingsValues();
        values.SetCameraPosition(-27566.008f, -9087.065f, -7819.3125f);
        values.SetTargetPositionFrom(_ourGalaxy.sunObj);
        _ourGalaxy.Show(searchResults, values, true);
        _ourGalaxy.SelectDSO(Database.sunDSO);
        _ourGalaxy.PopModalTo(null);
    }
}
