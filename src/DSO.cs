using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

// One object of the catalogue: a star or a deep-sky object. RA in hours, Dec in degrees,
// distances in light-years, apparent sizes in arcminutes, ages in millions of years. Values that
// follow from others (galactic coordinates, true size, absolute magnitude, luminosity) are
// computed when read. Unknown values: magnitude, absolute magnitude and metallicity 1000; age and
// luminosity 0; spectral type "".
public class DSO
{
    public enum Type_
    {
        Star = 0,
        OBAssociation = 1,
        OpenCluster = 2,
        NebGal = 3,
        PlanetaryNebula = 4,
        GlobularCluster = 5,
        Galaxy = 6,
        Pulsar = 7,
        BlazarQuasar = 8
    }

    public static readonly string[] TypeNames =
    {
        "Star", "OB Association", "Open Cluster", "Diffuse Nebula", "Planetary Nebula", "Globular Cluster",
        "Galaxy", "Pulsar", "Blazar/Quasar"
    };
    public static readonly int[] StarTypes = { 0 };
    public static readonly int[] DeepSkyTypes = { 1, 2, 3, 4, 5, 6 };
    public static readonly int[] AllTypes = { 0, 1, 2, 3, 4, 5, 6 };

    private const double UnknownValue = 1000.0;
    private const double LightYearsPerParsec = 3.26156;
    // Distance 0 is the Sun seen from the Earth, whose apparent magnitude is taken at 1 AU.
    private const double ParsecsPerAU = 4.84814e-6;
    private const double SunAbsoluteMagnitude = 4.83;

    private string _names = "";

    public int Type { get; set; }

    // The comma-separated name list, e.g. "M 13, NGC 6205, Hercules Globular Cluster".
    public string Names
    {
        get { return _names; }
        set
        {
            _names = value ?? "";
            NameComps = new List<string>();
            foreach (string name in _names.Split(','))
            {
                string trimmed = name.Trim();
                if (trimmed.Length > 0)
                {
                    NameComps.Add(trimmed);
                }
            }
        }
    }

    public List<string> NameComps { get; private set; } = new List<string>();
    public string Constellation { get; set; } = "";
    public double RA { get; set; }
    public double Dec { get; set; }
    public double Distance { get; set; }
    public double Magnitude { get; set; } = UnknownValue;
    public double ApparentWidth { get; set; }
    public double ApparentHeight { get; set; }
    public double Age { get; set; }
    public double Metallicity { get; set; } = UnknownValue;
    public string SpectralType { get; set; } = "";
    // "E", "R" or "E+R" for diffuse nebulae, "" otherwise.
    public string NebulaTypeStr { get; set; } = "";

    // State kept by the scene.
    public bool Visible { get; set; }
    public bool ManuallyLabeled { get; set; }
    public int SearchNameIndex { get; set; } = -1;
    public Vector3 ParticlePosition { get; set; }
    public Vector3 ParticleSize { get; set; }
    public RectTransform GVLabelTransform { get; set; }
    public TMP_Text GVLabelTextComp { get; set; }

    /// <summary>
    /// The first name; with common names preferred, the first name that has no digit in it, when
    /// there is one.
    /// </summary>
    public string DisplayName
    {
        get
        {
            if (NameComps.Count == 0)
            {
                return "";
            }
            SettingsMgr settingsMgr = OurGalaxy.settingsMgr;
            if (settingsMgr != null && settingsMgr.values != null && settingsMgr.values.preferCommonNames)
            {
                foreach (string name in NameComps)
                {
                    bool hasDigit = false;
                    foreach (char ch in name)
                    {
                        if (char.IsDigit(ch))
                        {
                            hasDigit = true;
                            break;
                        }
                    }
                    if (!hasDigit)
                    {
                        return name;
                    }
                }
            }
            return NameComps[0];
        }
    }

    /// <summary>
    /// One-line summary: kind, constellation, magnitude and distance, e.g.
    /// "Globular Cluster in Hercules, mag 5.8, 22,200 ly".
    /// </summary>
    public string DetailText
    {
        get
        {
            string kind = Type >= 0 && Type < TypeNames.Length ? TypeNames[Type] : "";
            if (Type == (int)Type_.NebGal)
            {
                if (NebulaTypeStr == "E")
                {
                    kind = "Emission Nebula";
                }
                else if (NebulaTypeStr == "R")
                {
                    kind = "Reflection Nebula";
                }
                else if (NebulaTypeStr == "E+R")
                {
                    kind = "Emission + Reflection Nebula";
                }
            }
            string constellationName = ConstellationData.ConstellationForAbbr(Constellation);
            string text = constellationName.Length > 0 ? kind + " in " + constellationName : kind;
            if (Magnitude != UnknownValue)
            {
                text += ", mag " + Magnitude.ToString("0.##");
            }
            if (Distance >= 1000000)
            {
                text += string.Format(", {0:#,0.#} million ly", Distance / 1000000);
            }
            else if (Distance >= 10)
            {
                text += string.Format(", {0:N0} ly", Distance);
            }
            else if (Distance > 0)
            {
                text += string.Format(", {0:N1} ly", Distance);
            }
            return text;
        }
    }

    public double GalLon
    {
        get { return Coords.EquatorialToGalactic(RA, Dec).lon; }
    }

    public double GalLat
    {
        get { return Coords.EquatorialToGalactic(RA, Dec).lat; }
    }

    // True sizes in light-years, from the apparent sizes and the distance (0 when either is 0).
    public double TrueWidth
    {
        get { return TrueSize(ApparentWidth); }
    }

    public double TrueHeight
    {
        get { return TrueSize(ApparentHeight); }
    }

    public double AbsoluteMag
    {
        get
        {
            if (Magnitude == UnknownValue)
            {
                return UnknownValue;
            }
            double parsecs = Distance > 0 ? Distance / LightYearsPerParsec : ParsecsPerAU;
            return Magnitude - 5.0 * (Math.Log10(parsecs) - 1.0);
        }
    }

    // Visual luminosity in Suns.
    public double Luminosity
    {
        get
        {
            double absoluteMag = AbsoluteMag;
            if (absoluteMag == UnknownValue)
            {
                return 0;
            }
            return Math.Pow(10.0, 0.4 * (SunAbsoluteMagnitude - absoluteMag));
        }
    }

    public bool IsMessier()
    {
        foreach (string name in NameComps)
        {
            if (name.Length > 2 && name.StartsWith("M "))
            {
                bool allDigits = true;
                for (int i = 2; i < name.Length; i++)
                {
                    if (!char.IsDigit(name[i]))
                    {
                        allDigits = false;
                        break;
                    }
                }
                if (allDigits)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public string CreateNamesStr()
    {
        return string.Join(", ", NameComps);
    }

    private double TrueSize(double arcminutes)
    {
        if (arcminutes <= 0 || Distance <= 0)
        {
            return 0;
        }
        return 2.0 * Distance * Math.Tan(Coords.ToRadians(arcminutes / 60.0) / 2.0);
    }
}
