/*
 * Builds the galaxy views. CellClicked maps a cell index 0–10 to a view. The all view searches
 * every galaxy; each group view instead looks up a fixed list of catalogue names with
 * FindObjectsByName. The results are shown with the camera aimed at the galaxy object, and then a
 * central member is selected or labelled. Most views share ShowSearchResults, while the Local
 * Group uses ShowSearchResultsForLocal, which uses a nearer camera position and turns on deep-sky
 * labels. Start caches the galaxy instance and settings manager, so it must run before any view is
 * shown. Each Info method opens a panel through the inherited ShowInfoPanel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ViewsGalaxiesScript : ViewsScript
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
            // An index outside 0–10 shows no view, but AskForReview is still called.
            switch (cellScript.index)
            {
                case 0:
                    ShowAllGalaxies();
                    break;
                case 1:
                    ShowLocalGroup();
                    break;
                case 2:
                    ShowM81Group();
                    break;
                case 3:
                    ShowCentaurusAGroup();
                    break;
                case 4:
                    ShowM83Group();
                    break;
                case 5:
                    ShowSculptorGroup();
                    break;
                case 6:
                    ShowM94Group();
                    break;
                case 7:
                    ShowM101Group();
                    break;
                case 8:
                    ShowM51Group();
                    break;
                case 9:
                    ShowLeoIGroup();
                    break;
                case 10:
                    ShowLeoTripletGroup();
                    break;
            }
            
            _ourGalaxy.AskForReview();
        }
    }

    public void ShowAllGalaxies()
    {
        SearchParameters parms = new SearchParameters();
        parms.objectTypes = new[] { (int)Database.ObjectTypes.Galaxy };
        List<DSO> searchResults = Search.DoSearch(parms);
        // The whole galaxy search is shown first; only after that are ten well-known galaxies
        // looked up by name.
        ShowSearchResults(searchResults);
            
        // Find the objects by name, and show them, and label
        List<DSO> specificObjects = Search.FindObjectsByName(new[] { "M 31", "M 81", "Centaurus A", "M 83", "NGC 253", "M 94", "M 101", "M 51", "M 96", "M 66" });
        // The named objects are passed to ShowDSOs and then labelled one by one with
        // ManuallyLabeled set. This view selects no galaxy.
        _ourGalaxy.ShowDSOs(specificObjects);
        foreach (DSO dso in specificObjects)
        {
            _ourGalaxy.LabelDSO(dso, true);
            dso.ManuallyLabeled = true;
        }
    }
    
    public void ShowAllGalaxiesInfo()
    {
        ShowInfoPanel("All Galaxies", "Info/Builtin/Galaxies/AllGalaxies");
    }
    
    public void ShowLocalGroup()
    {
        // The Local Group is the only view sent to ShowSearchResultsForLocal. It selects nothing
        // afterwards and relies on that method's deep-sky labelling instead.
        List<DSO> searchResults = Search.FindObjectsByName(new[] { "M 31", "M 32", "M 33", "M 110", "NGC 147",
            "NGC 185", "IC 1613", "NGC 6822", "LMC", "IC 10", "SMC", "NGC 3109", "Leo I", "Leo II", "Leo T",
            "Leo A", "Leo P", "Leo V", "Leo IV", "Sag dIr", "Pegasus", "BootesI", "Cetus", "CVnI", "[KK2000] 03",
            "And III", "And I", "Sculptor", "And V", "And II", "Fornax", "SexDSph", "UMin", "Draco", "Sag dSph",
            "Tucana", "And VII", "Peg dSph", "UMa I", "BootesII", "BootesIII", "ComaI", "Segue 2", "Hercules",
            "PiscesII", "Carina" });
        ShowSearchResultsForLocal(searchResults);
    }
    
    public void ShowLocalGroupInfo()
    {
        ShowInfoPanel("Local Group", "Info/Builtin/Galaxies/LocalGroup");
    }
    
    public void ShowM81Group()
    {
        List<DSO> searchResults = Search.FindObjectsByName(new[] { "M 81", "M 82", "NGC 4236", "IC 342", "NGC 2403", 
            "NGC 2976", "NGC 3077", "DDO078", "F8D1", "FM1", "HIJASS J1021+6842", "HS117", "HolmI", "HolmII", "HolmIX",
            "IKN", "KKH57", "KDG 52", "NGC 2366", "BK3N", "KDG 61", "BK5N", "BK6N", "KDG 73", "DDO 53", "UGC 4483",
            "KDG 63", "KDG 64", "DDO 82", "UGC 6456", "UGC 7242", "DDO 165", "DDO 44" });
        // Every group view follows the same order: show the results, then select the group's main
        // galaxy by name, so the selection applies to what has just been shown.
        ShowSearchResults(searchResults);
        _ourGalaxy.SelectDSOWithName("M 81");
    }
    
    public void ShowM81GroupInfo()
    {
        ShowInfoPanel("M 81 Group", "Info/Builtin/Galaxies/M81Group");
    }
    
    public void ShowCentaurusAGroup()
    {
        // "HIPASS J1348-37" appears twice in the list; FindObjectsByName returns each object once.
        List<DSO> searchResults = Search.FindObjectsByName(new[] { "[KK2000] 53", "HIPASS J1348-37", "NGC 5128",
            "KK 189", "[KK2000] 58", "HIPASS J1337-39", "HIPASS J1348-37", "HIPASS J1351-47", "[KK2000] 51",
            "[KK2000] 55", "[KK2000] 57", "KK 182", "KK 203", "KK 213", "KK 217", "KK 221", "NGC 4945", "NGC 5102", 
            "NGC 5206", "NGC 5237", "ESO269-037", "ESO269-058", "ESO269-066", "KK 196", "KK 197", "ESO324-024",
            "KK 211", "ESO325-011", "ESO384-016" });
        ShowSearchResults(searchResults);
        _ourGalaxy.SelectDSOWithName("NGC 5128");
    }
    
    public void ShowCentaurusAGroupInfo()
    {
        ShowInfoPanel("Centaurus A Group", "Info/Builtin/Galaxies/CentaurusAGroup");
    }
    
    public void ShowM83Group()
    {
        List<DSO> searchResults = Search.FindObjectsByName(new[] { "KK 200", "[KK2000] 54", "KK 218", "IC 4247",
            "IC 4316", "KK 208", "KK 195", "KK 198", "M 83", "NGC 5253", "NGC 5264", "ESO444-084", "KK 208" });
        ShowSearchResults(searchResults);
        _ourGalaxy.SelectDSOWithName("M 83");
    }
    
    public void ShowM83GroupInfo()
    {
        ShowInfoPanel("M 83 Group", "Info/Builtin/Galaxies/M83Group");
    }

    public void ShowSculptorGroup()
    {
        List<DSO> searchResults = Search.FindObjectsByName(new[] { "IC 1574", "NGC 59", "NGC 247", "NGC 625", 
            "NGC 7793", "KDG 2", "ESO540-032", "ESO245-005", "Sc 22", "ESO349-031", "NGC 253", "DDO 6" });
        ShowSearchResults(searchResults);
        _ourGalaxy.SelectDSOWithName("NGC 253");
    }

    public void ShowSculptorGroupInfo()
    {
        ShowInfoPanel("Sculptor Group", "Info/Builtin/Galaxies/SculptorGroup");
    }

    public void ShowM94Group()
    {
        List<DSO> searchResults = Search.FindObjectsByName(new[] { "IC 3687", "IC 4182", "M 94", "NGC 4144",
            "NGC 4190", "NGC 4214", "NGC 4244", "NGC 4395", "NGC 4449", "DDO 99", "DDO 126", "DDO 125", "DDO 133",
            "DDO 168" });
        ShowSearchResults(searchResults);
        _ourGalaxy.SelectDSOWithName("M 94");
    }

    public void ShowM94GroupInfo()
    {
        ShowInfoPanel("M 94 Group", "Info/Builtin/Galaxies/M94Group");
    }

    public void ShowM101Group()
    {
        List<DSO> searchResults = Search.FindObjectsByName(new[] { "M 101", "NGC 5204", "NGC 5474", "NGC 5477",
            "NGC 5585", "HolmIV", "DDO 194" });
        ShowSearchResults(searchResults);
        _ourGalaxy.SelectDSOWithName("M 101");
    }

    public void ShowM101GroupInfo()
    {
        ShowInfoPanel("M 101 Group", "Info/Builtin/Galaxies/M101Group");
    }

    public void ShowM51Group()
    {
        List<DSO> searchResults = Search.FindObjectsByName(new[] { "M 51", "NGC 5195", "NGC 5023", "NGC 5229",
            "M 63" });
        ShowSearchResults(searchResults);
        _ourGalaxy.SelectDSOWithName("M 51");
    }

    public void ShowM51GroupInfo()
    {
        ShowInfoPanel("M 51 Group", "Info/Builtin/Galaxies/M51Group");
    }

    public void ShowLeoIGroup()
    {
        List<DSO> searchResults = Search.FindObjectsByName(new[] { "M 95", "M 96", "M 105", "NGC 3299", "NGC 3377",
            "NGC 3384", "NGC 3412", "NGC 3489" });
        ShowSearchResults(searchResults);
        _ourGalaxy.SelectDSOWithName("M 96");
    }

    public void ShowLeoIGroupInfo()
    {
        ShowInfoPanel("Leo I Group", "Info/Builtin/Galaxies/LeoIGroup");
    }

    public void ShowLeoTripletGroup()
    {
        // The Leo Triplet is the only group view that also labels every member by hand, all three
        // of them, setting ManuallyLabeled on each.
        List<DSO> searchResults = Search.FindObjectsByName(new[] { "M 65", "M 66", "NGC 3628" });
        ShowSearchResults(searchResults);
        _ourGalaxy.SelectDSOWithName("M 66");
        foreach (DSO dso in searchResults)
        {
            _ourGalaxy.LabelDSO(dso, true);
            dso.ManuallyLabeled = true;
        }
    }

    public void ShowLeoTripletGroupInfo()
    {
        ShowInfoPanel("Leo Triplet Group", "Info/Builtin/Galaxies/LeoTripletGroup");
    }
    
    /// <summary>
    /// Unlike the diffuse-nebula view, this method selects nothing; selection is left to each
    /// caller. ShowAllGalaxies selects no galaxy, and each group view calls SelectDSOWithName after
    /// this returns.
    /// </summary>
    private void ShowSearchResults(List<DSO> searchResults)
    {
        SettingsValues values = new SettingsValues();
        // This is one fixed camera position for the all view and the nine non-local groups. Its
        // distance from the origin is about 9.2e7 units, from the square root of (9.034e7)² +
        // (1.753e7)².
        values.SetCameraPosition(0f, -9.034389E+07f, -17528056);
        values.SetTargetPositionFrom(_ourGalaxy.galaxyObj);
        values.showAxes = true;
        // preferCommonNames is turned off only here; ShowSearchResultsForLocal does not set it.
        values.preferCommonNames = false;
        _ourGalaxy.Show(searchResults, values, true);
        _ourGalaxy.PopModalTo(null);
    }
    
    private void ShowSearchResultsForLocal(List<DSO> searchResults)
    {
        SettingsValues values = new SettingsValues();
        // This is about 1.96e6 units from the origin, from the square root of 1855781² + 618578²,
        // roughly 47 times nearer than the group camera.
        values.SetCameraPosition(0f, -1855781, -618578.4f);
        values.SetTargetPositionFrom(_ourGalaxy.galaxyObj);
        values.labelDeepSky = true;
        // It labels deep-sky objects up to a limit of 20, passed as a float here, while the
        // diffuse-nebula views use 7.
        values.labelDeepSkyLimit = 20f;
        values.showAxes = true;
        _ourGalaxy.Show(searchResults, values, true);
        _ourGalaxy.PopModalTo(null);
    }
}
