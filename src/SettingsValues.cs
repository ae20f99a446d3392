/*
 * Plain data holders for the app's saved state: camera position, up vector and field of view, a
 * target point, sky view offset and scale, label and overlay toggles, the list of saved objects
 * and the selected object. Field defaults give a fresh instance the camera at
 * DEFAULT_CAMERA_DISTANCE along z, with its up vector at -1 on z. The setter methods copy vectors
 * into the separate float fields one axis at a time.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records an object by its type code, names string and constellation instead of holding the DSO
/// itself, plus whether it was labelled by hand.
/// </summary>
public class SavedDSO
{
    public int Type { get; set; }
    public string Names { get; set; }
    public string Constellation { get; set; }
    public bool ManuallyLabeled { get; set; }

    public SavedDSO(int type, string names, string constellation, bool manuallyLabeled)
    {
        Type = type;
        Names = names;
        Constellation = constellation;
        ManuallyLabeled = manuallyLabeled;
    }
}

public class SettingsValues
{
    public static readonly int CURRENT_VERSION = 1;

    // NOTE that these attributes become property names in JSON; hence the uncapitalized names.
    public int version = CURRENT_VERSION;
    public float cameraX;
    public float cameraY;
    public float cameraZ = OurGalaxy.DEFAULT_CAMERA_DISTANCE;
    public float cameraUpX;
    public float cameraUpY;
    public float cameraUpZ = -1;
    public float cameraFieldOfView = OurGalaxy.DEFAULT_FOV;
    public string infoStr = "";
    public bool labelArms;
    public bool labelBrightStars;
    public bool labelDeepSky;
    public float labelBrightStarsLimit = -2;
    public float labelDeepSkyLimit;
    public bool preferCommonNames = true;
    public bool scaleDSOs = true;
    public bool showAxes;
    public bool showConstellationLabelsGV;
    public bool showConstellationLabelsSV = true;
    public bool showConstellationSectors;
    public bool showDarkMatterHalo;
    public bool showGalacticBulge;
    public bool showingSkyView;
    public bool showStellarHalo;
    public bool showThickDisk;
    public bool showThinDisk;
    public float skyViewUserOffsetX;
    public float skyViewUserOffsetY;
    public float skyViewUserScale = 1;
    public float targetX;
    public float targetY;
    public float targetZ;

    /// <summary>
    /// readonly fixes only the list instance; entries can still be added and removed in place.
    /// </summary>
    public readonly List<SavedDSO> savedDSOs = new List<SavedDSO>();
    public string selectedDSO = null;

    public void SetCameraPosition(float x, float y, float z)
    {
        cameraX = x;
        cameraY = y;
        cameraZ = z;
    }

    public void SetCameraUpPosition(float x, float y, float z)
    {
        cameraUpX = x;
        cameraUpY = y;
        cameraUpZ = z;
    }

    /// <summary>
    /// Same effect as the three-float overload, taking the components from a Vector3.
    /// </summary>
    public void SetCameraUpPosition(Vector3 up)
    {
        cameraUpX = up.x;
        cameraUpY = up.y;
        cameraUpZ = up.z;
    }

    public void SetTargetPosition(float x, float y, float z)
    {
        targetX = x;
        targetY = y;
        targetZ = z;
    }

    /// <summary>
    /// Copies the object's current world-space transform position; later moves of the object are
    /// not tracked.
    /// </summary>
    public void SetTargetPositionFrom(GameObject obj)
    {
        Vector3 positionRelToWorkingGalacticCenter = obj.transform.position;
        targetX = positionRelToWorkingGalacticCenter.x;
        targetY = positionRelToWorkingGalacticCenter.y;
        targetZ = positionRelToWorkingGalacticCenter.z;
    }
}
