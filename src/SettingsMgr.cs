using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Animations;

/// <summary>
/// Holds the settings of the current view, and reads and writes them as the JSON of
/// SettingsValues: the saved view in the defaults file, shared view files and strings, and the
/// views' info texts.
/// </summary>
public class SettingsMgr
{
    public SettingsValues values = new SettingsValues();

    private static string DefaultsPath
    {
        get { return Path.Combine(Application.persistentDataPath, "!Defaults" + OurGalaxy.OUR_GALAXY_FILE_EXTENSION); }
    }

    public void Apply(SettingsValues newValues)
    {
        values = newValues;
        OurGalaxy.instance.ApplySettings(newValues);
    }

    public bool ReadFromDefaults()
    {
        return ReadFromFile(DefaultsPath);
    }

    /// <summary>
    /// Returns false, leaving the values as they were, when the file is missing.
    /// </summary>
    public bool ReadFromFile(string path, bool apply = true)
    {
        if (!File.Exists(path))
        {
            return false;
        }
        return ReadFromString(File.ReadAllText(path), apply);
    }

    public bool ReadFromString(string str, bool apply)
    {
        SettingsValues newValues = JsonConvert.DeserializeObject<SettingsValues>(str);
        if (apply)
        {
            // A whole view replaces the objects shown, as the views do through OurGalaxy.Show
            OurGalaxy.instance.RemoveAllDSOsOfType(DSO.AllTypes);
            Apply(newValues);
        }
        else
        {
            values = newValues;
        }
        return true;
    }

    /// <summary>
    /// Takes the current view from the scene, then writes it to the defaults file.
    /// </summary>
    public void WriteToDefaults()
    {
        TakeViewFromScene();
        WriteToFile(DefaultsPath);
    }

    /// <summary>
    /// Writes the values as they are, as the views' info files hold them.
    /// </summary>
    public void WriteToFile(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, Serialized());
    }

    /// <summary>
    /// Takes the current view from the scene and returns it as the defaults file holds it (a
    /// shared view is the same).
    /// </summary>
    public string WriteToString()
    {
        TakeViewFromScene();
        return Serialized();
    }

    /// <summary>
    /// Takes from the running scene what the saved view holds.
    /// </summary>
    private void TakeViewFromScene()
    {
        OurGalaxy ourGalaxy = OurGalaxy.instance;
        Vector3 cameraPosition = ourGalaxy.cameraComp.transform.position;
        values.SetCameraPosition(cameraPosition.x, cameraPosition.y, cameraPosition.z);
        values.SetCameraUpPosition(ourGalaxy.cameraComp.GetComponent<AimConstraint>().worldUpVector);
        values.SetTargetPositionFrom(ourGalaxy.targetObj);
        values.savedDSOs.Clear();
        foreach (DSO dso in Database.DeepSkyObjects)
        {
            if (dso.Visible)
            {
                values.savedDSOs.Add(new SavedDSO(dso.Type, dso.Names, dso.Constellation, dso.ManuallyLabeled));
            }
        }
        values.selectedDSO = ourGalaxy.SelectedDSO == null ? null : ourGalaxy.SelectedDSO.Names;
    }

    private string Serialized()
    {
        return JsonConvert.SerializeObject(values, Formatting.Indented);
    }
}
