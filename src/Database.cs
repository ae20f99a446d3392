using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;

// The object catalogue, read from the text asset "Catalogue" (CSV with a header line: Type, Names,
// Constellation, RA, Dec, Distance, Magnitude, Width, Height, Age, Metallicity, SpectralType,
// NebulaType; an empty field is an unknown value, an empty Height is the Width).
public static class Database
{
    public enum ObjectTypes
    {
        Star = 0,
        OBAssociation = 1,
        OpenCluster = 2,
        DiffuseNebula = 3,
        PlanetaryNebula = 4,
        GlobularCluster = 5,
        Galaxy = 6
    }

    // A constellation's name placed in the galaxy view, in scene units (light-years), in the
    // direction where the constellation stands in the sky as seen from the Sun.
    public class ConstellationLabel
    {
        public string name;
        public float x;
        public float y;
        public float z;
        public Transform gvLabelTransform;
        public TMP_Text gvLabelTextComp;
    }

    private const string CatalogueResource = "Catalogue";
    private const double ConstellationLabelDistance = 10000.0;

    private static bool _dataRead;

    public static DSO sunDSO;
    public static readonly List<DSO> DeepSkyObjects = new List<DSO>();
    public static readonly List<ConstellationLabel> ConstellationLabels = new List<ConstellationLabel>();

    /// <summary>
    /// Reads the catalogue and builds the Sun, the objects and the constellation labels. Only the
    /// first call reads; later calls do nothing.
    /// </summary>
    public static void ReadData()
    {
        if (_dataRead)
        {
            return;
        }
        DeepSkyObjects.AddRange(ParseCatalogue(Resources.Load<TextAsset>(CatalogueResource).text));
        sunDSO = new DSO
        {
            Type = (int)ObjectTypes.Star,
            Names = "Sun, Sol",
            Distance = 0,
            Magnitude = -26.74,
            Age = 4600,
            Metallicity = 0,
            SpectralType = "G2V"
        };

        for (int i = 0; i < ConstellationData.ConstellationNames.Length; i++)
        {
            (double lon, double lat) = Coords.EquatorialToGalactic(ConstellationData.LabelRAs[i], ConstellationData.LabelDecs[i]);
            (float x, float y, float z) = Utility.Xyz(lon, lat, ConstellationLabelDistance);
            ConstellationLabels.Add(new ConstellationLabel
            {
                name = ConstellationData.ConstellationNames[i],
                x = x,
                y = y,
                z = z
            });
        }
        _dataRead = true;
    }

    /// <summary>
    /// The object with this type, names string and constellation (as kept in a saved view), or
    /// null.
    /// </summary>
    public static DSO FindDSOWith(int type, string names, string constellation)
    {
        foreach (DSO dso in DeepSkyObjects)
        {
            if (dso.Type == type && dso.Names == names && dso.Constellation == constellation)
            {
                return dso;
            }
        }
        return null;
    }

    private static List<DSO> ParseCatalogue(string text)
    {
        List<DSO> objects = new List<DSO>();
        string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        Dictionary<string, int> columns = null;
        for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
        {
            if (lines[lineIndex].Trim().Length == 0)
            {
                continue;
            }
            List<string> fields = SplitCsvLine(lines[lineIndex]);
            if (columns == null)
            {
                columns = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < fields.Count; i++)
                {
                    columns[fields[i]] = i;
                }
                continue;
            }
            objects.Add(ParseObject(fields, columns));
        }
        return objects;
    }

    private static DSO ParseObject(List<string> fields, Dictionary<string, int> columns)
    {
        Func<string, string> field = name =>
        {
            int index = columns[name];
            return index < fields.Count ? fields[index].Trim() : "";
        };
        DSO dso = new DSO
        {
            Type = int.Parse(field("Type"), CultureInfo.InvariantCulture),
            Names = field("Names"),
            Constellation = field("Constellation"),
            RA = Coords.ParseRaStr(field("RA")),
            Dec = Coords.ParseDecStr(field("Dec")),
            Distance = NumberOr(field("Distance"), 0),
            Magnitude = NumberOr(field("Magnitude"), 1000),
            ApparentWidth = NumberOr(field("Width"), 0),
            Age = NumberOr(field("Age"), 0),
            Metallicity = NumberOr(field("Metallicity"), 1000),
            SpectralType = field("SpectralType"),
            NebulaTypeStr = field("NebulaType")
        };
        dso.ApparentHeight = NumberOr(field("Height"), dso.ApparentWidth);
        return dso;
    }

    private static double NumberOr(string text, double unknown)
    {
        if (text.Length == 0)
        {
            return unknown;
        }
        return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    // Fields split by commas; a field in double quotes may hold commas, and "" inside it is a quote.
    private static List<string> SplitCsvLine(string line)
    {
        List<string> fields = new List<string>();
        StringBuilder current = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < line.Length; i++)
        {
            char ch = line[i];
            if (quoted)
            {
                if (ch == '"' && i + 1 < line.Length && line[i + 1] == '"')
                {
                    current.Append('"');
                    i++;
                }
                else if (ch == '"')
                {
                    quoted = false;
                }
                else
                {
                    current.Append(ch);
                }
            }
            else if (ch == '"')
            {
                quoted = true;
            }
            else if (ch == ',')
            {
                fields.Add(current.ToString());
                current.Clear();
            }
            else
            {
                current.Append(ch);
            }
        }
        fields.Add(current.ToString());
        return fields;
    }
}
