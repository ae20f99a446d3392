/*
 * Lists Messier objects from the deep-sky database, either all of them or those of one object
 * type, selected by the index of a clicked cell. Each view scans Database.DeepSkyObjects for
 * entries where IsMessier is true, and the five type views also require a matching Type. The list
 * then goes to one of five display methods. These share deep-sky labels limited to 20 and do not
 * prefer common names; they differ only in camera position, target object, axes and the third Show
 * argument. Every display method ends with PopModalTo(null).
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class ViewsMessierScript : ViewsScript
{
    private OurGalaxy _ourGalaxy;
    private SettingsMgr _settingsMgr;

    /// <summary>
    /// Caches the OurGalaxy instance used by CellClicked and the display methods; it must run
    /// before any cell is clicked.
    /// </summary>
    public void Start()
	{
        _ourGalaxy = OurGalaxy.instance;
        _settingsMgr = OurGalaxy.settingsMgr;
    }

    /// <summary>
    /// Indexes 0 to 5 pick a view; a cell with another index shows nothing but still reaches
    /// AskForReview, and a cell without a CellScript is ignored.
    /// </summary>
    public override void CellClicked(GameObject cell)
    {
        CellScript cs = cell.GetComponent<CellScript>();
        if (cs != null)
        {
            switch (cs.index)
            {
                case 0: ShowAllMessierObjects(); break;
                case 1: ShowMessierOpenClusters(); break;
                case 2: ShowMessierDiffuseNebulae(); break;
                case 3: ShowMessierPlanetaryNebulae(); break;
                case 4: ShowMessierGlobularClusters(); break;
                case 5: ShowMessierGalaxies(); break;
            }
            _ourGalaxy.AskForReview();
        }
    }

    public void ShowAllMessierObjects()
    {
        List<DSO> DSOsAll = new List<DSO>();
        foreach (DSO dso in Database.DeepSkyObjects)
        {
            // There is no type test here, so this list holds every Messier object of any type,
            // including ones that none of the five type views lists.
            if (dso.IsMessier())
            {
                DSOsAll.Add(dso);
            }
        }
        ShowSearchResultsForAll(DSOsAll);
    }

    public void ShowAllMessierObjectsInfo()
    {
        ShowInfoPanel("All Messier Objects", "Info/Builtin/Messier/AllMessierObjects");
    }

    public void ShowMessierOpenClusters()
    {
        List<DSO> DSOsOpenClusters = new List<DSO>();
        foreach (DSO dso in Database.DeepSkyObjects)
        {
            if (dso.Type == (int)Database.ObjectTypes.OpenCluster && dso.IsMessier())
            {
                DSOsOpenClusters.Add(dso);
            }
        }
        ShowSearchResults(DSOsOpenClusters);
    }

    public void ShowMessierOpenClustersInfo()
    {
        ShowInfoPanel("Messier Open Clusters", "Info/Builtin/Messier/MessierOpenClusters");
    }

    public void ShowMessierDiffuseNebulae()
    {
        List<DSO> DSOsDiffuseNebulae = new List<DSO>();
        foreach (DSO dso in Database.DeepSkyObjects)
        {
            if (dso.Type == (int)Database.ObjectTypes.DiffuseNebula && dso.IsMessier())
            {
                DSOsDiffuseNebulae.Add(dso);
            }
        }
        ShowSearchResults(DSOsDiffuseNebulae);
    }

    public void ShowMessierDiffuseNebulaeInfo()
    {
        ShowInfoPanel("Messier Diffuse Nebulae", "Info/Builtin/Messier/MessierDiffuseNebulae");
    }

    public void ShowMessierPlanetaryNebulae()
    {
        List<DSO> DSOsPlanetaryNebulae = new List<DSO>();
        foreach (DSO dso in Database.DeepSkyObjects)
        {
            if (dso.Type == (int)Database.ObjectTypes.PlanetaryNebula && dso.IsMessier())
            {
                DSOsPlanetaryNebulae.Add(dso);
            }
        }
        ShowSearchResultsForPN(DSOsPlanetaryNebulae);
    }

    public void ShowMessierPlanetaryNebulaeInfo()
    {
        ShowInfoPanel("Messier Planetary Nebulae", "Info/Builtin/Messier/MessierPlanetaryNebulae");
    }

    public void ShowMessierGlobularClusters()
    {
        List<DSO> DSOsGlobularClusters = new List<DSO>();
        foreach (DSO dso in Database.DeepSkyObjects)
        {
            if (dso.Type == (int)Database.ObjectTypes.GlobularCluster && dso.IsMessier())
            {
                DSOsGlobularClusters.Add(dso);
            }
        }
        ShowSearchResultsForGC(DSOsGlobularClusters);
    }

    public void ShowMessierGlobularClustersInfo()
    {
        ShowInfoPanel("Messier Globular Clusters", "Info/Builtin/Messier/MessierGlobularClusters");
    }

    public void ShowMessierGalaxies()
    {
        List<DSO> DSOsGalaxies = new List<DSO>();
        foreach (DSO dso in Database.DeepSkyObjects)
        {
            if (dso.Type == (int)Database.ObjectTypes.Galaxy && dso.IsMessier())
            {
                DSOsGalaxies.Add(dso);
            }
        }
        ShowSearchResultsForGlx(DSOsGalaxies);
    }

    public void ShowMessierGalaxiesInfo()
    {
        ShowInfoPanel("Messier Galaxies", "Info/Builtin/Messier/MessierGalaxies");
    }




    // SHOW SEARCH RESULTS

    private void ShowSearchResults(List<DSO> searchResults)
    {
        // Used for open clusters and diffuse nebulae: the camera sits at (-26926, 0, -28790)
        // looking at sunObj, with the up vector set.
        SettingsValues values = new SettingsValues();
        values.labelDeepSky = true;
        values.labelDeepSkyLimit = 20;
        values.preferCommonNames = false;
        values.SetCameraPosition(-26926, 0, -28790);
        values.SetCameraUpPosition(Vector3.up);
        values.SetTargetPositionFrom(_ourGalaxy.sunObj);
		// lookAtTarget is false here and in the other near views but true for the galaxy view.
		_ourGalaxy.Show(searchResults, values, false);
        _ourGalaxy.PopModalTo(null);
    }

    /// <summary>
    /// Same set-up as ShowSearchResults, except that the camera z is -25000 instead of -28790.
    /// </summary>
    private void ShowSearchResultsForAll(List<DSO> searchResults)
    {
        SettingsValues values = new SettingsValues();
        values.labelDeepSky = true;
        values.labelDeepSkyLimit = 20;
        values.preferCommonNames = false;
        values.SetCameraPosition(-26926, 0, -25000);
        values.SetCameraUpPosition(Vector3.up);
        values.SetTargetPositionFrom(_ourGalaxy.sunObj);
		_ourGalaxy.Show(searchResults, values, false);
        _ourGalaxy.PopModalTo(null);
    }

    /// <summary>
    /// Planetary nebulae get the same set-up again, with the camera z at -15000.
    /// </summary>
    private void ShowSearchResultsForPN(List<DSO> searchResults)
    {
        SettingsValues values = new SettingsValues();
        values.labelDeepSky = true;
        values.labelDeepSkyLimit = 20;
        values.preferCommonNames = false;
        values.SetCameraPosition(-26926, 0, -15000);
        values.SetCameraUpPosition(Vector3.up);
        values.SetTargetPositionFrom(_ourGalaxy.sunObj);
		_ourGalaxy.Show(searchResults, values, false);
        _ourGalaxy.PopModalTo(null);
    }

    /// <summary>
    /// Globular clusters are viewed from (0, -165000, -5000) aimed at galaxyObj instead of sunObj,
    /// with no up vector set; this matches the globular cluster views' camera except for y, which
    /// is -190000 there.
    /// </summary>
    private void ShowSearchResultsForGC(List<DSO> searchResults)
    {
        SettingsValues values = new SettingsValues();
        values.labelDeepSky = true;
        values.labelDeepSkyLimit = 20;
        values.preferCommonNames = false;
        values.SetCameraPosition(0, -165000, -5000);
        values.SetTargetPositionFrom(_ourGalaxy.galaxyObj);
		_ourGalaxy.Show(searchResults, values, false);
        _ourGalaxy.PopModalTo(null);
    }

    /// <summary>
    /// Galaxies turn on showAxes, use a far camera aimed at galaxyObj and pass true as the third
    /// Show argument, unlike the other Messier views.
    /// </summary>
    private void ShowSearchResultsForGlx(List<DSO> searchResults)
    {
        SettingsValues values = new SettingsValues();
        values.labelDeepSky = true;
        values.labelDeepSkyLimit = 20;
        values.preferCommonNames = false;
        values.showAxes = true;
        values.SetCameraPosition(-8.884353e+006f, -9.875927e+007f, -1.787904e+007f);
        values.SetTargetPositionFrom(_ourGalaxy.galaxyObj);
		_ourGalaxy.Show(searchResults, values, true);
        _ourGalaxy.PopModalTo(null);
    }
}
