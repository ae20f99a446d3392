using System;
using System.Globalization;

// Sky coordinates: parsing and display of RA and Dec, and the change from equatorial (J2000) to
// galactic coordinates.
public static class Coords
{
    // The north galactic pole in J2000 (RA and Dec in degrees) and the galactic longitude of the
    // north celestial pole.
    private const double NorthGalacticPoleRA = 192.85948;
    private const double NorthGalacticPoleDec = 27.12825;
    private const double NorthCelestialPoleLon = 122.93192;

    /// <summary>
    /// Reads a right ascension such as "5 35 17", "5:35:17", "5h35m17s" or "5.588" and returns
    /// hours. Returns NaN when the text is not a right ascension.
    /// </summary>
    public static double ParseRaStr(string text)
    {
        return ParseSexagesimal(text, "hHmMsS:'\"");
    }

    /// <summary>
    /// Reads a declination such as "-5 23 28", "-5:23", "-5d23m28s" or "-5.39" and returns
    /// degrees. A leading minus applies to the minutes and seconds too, so "-0 30" is -0.5.
    /// Returns NaN when the text is not a declination.
    /// </summary>
    public static double ParseDecStr(string text)
    {
        return ParseSexagesimal(text, "dDmMsS:'\"\u00b0\u2032\u2033");
    }

    // Units (or minutes, seconds) from text whose fields are split by spaces or by any of the
    // separator characters; a leading sign applies to every field.
    private static double ParseSexagesimal(string text, string separators)
    {
        if (text == null)
        {
            return double.NaN;
        }
        string trimmed = text.Trim();
        double sign = 1;
        if (trimmed.StartsWith("-") || trimmed.StartsWith("\u2212"))
        {
            sign = -1;
            trimmed = trimmed.Substring(1);
        }
        else if (trimmed.StartsWith("+"))
        {
            trimmed = trimmed.Substring(1);
        }
        foreach (char separator in separators)
        {
            trimmed = trimmed.Replace(separator, ' ');
        }
        string[] fields = trimmed.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (fields.Length == 0 || fields.Length > 3)
        {
            return double.NaN;
        }
        double value = 0;
        double scale = 1;
        foreach (string field in fields)
        {
            double number;
            if (!double.TryParse(field, NumberStyles.Float, CultureInfo.InvariantCulture, out number) || number < 0)
            {
                return double.NaN;
            }
            value += number / scale;
            scale *= 60;
        }
        return sign * value;
    }

    /// <summary>
    /// Right ascension in hours as "05h 35m 17s".
    /// </summary>
    public static string ToHhmmss(double hours)
    {
        hours = ((hours % 24) + 24) % 24;
        long seconds = (long)Math.Round(hours * 3600) % (24 * 3600);
        return string.Format("{0:00}h {1:00}m {2:00}s", seconds / 3600, seconds / 60 % 60, seconds % 60);
    }

    /// <summary>
    /// Declination in degrees as "-05° 23' 28\"" (always signed).
    /// </summary>
    public static string ToDdmmss(double degrees)
    {
        long seconds = (long)Math.Round(Math.Abs(degrees) * 3600);
        string sign = degrees < 0 && seconds > 0 ? "-" : "+";
        return string.Format("{0}{1:00}\u00b0 {2:00}' {3:00}\"", sign, seconds / 3600, seconds / 60 % 60, seconds % 60);
    }

    public static double ToRadians(double degrees)
    {
        return degrees * Math.PI / 180.0;
    }

    /// <summary>
    /// Galactic longitude and latitude in degrees (longitude 0 to 360) from J2000 right ascension
    /// in hours and declination in degrees.
    /// </summary>
    public static (double lon, double lat) EquatorialToGalactic(double raHours, double decDegrees)
    {
        double ra = ToRadians(raHours * 15.0);
        double dec = ToRadians(decDegrees);
        double poleRA = ToRadians(NorthGalacticPoleRA);
        double poleDec = ToRadians(NorthGalacticPoleDec);

        double sinLat = Math.Sin(dec) * Math.Sin(poleDec) + Math.Cos(dec) * Math.Cos(poleDec) * Math.Cos(ra - poleRA);
        double lat = Math.Asin(Math.Max(-1.0, Math.Min(1.0, sinLat)));
        double y = Math.Cos(dec) * Math.Sin(ra - poleRA);
        double x = Math.Sin(dec) * Math.Cos(poleDec) - Math.Cos(dec) * Math.Sin(poleDec) * Math.Cos(ra - poleRA);
        double lon = NorthCelestialPoleLon - Math.Atan2(y, x) * 180.0 / Math.PI;
        lon = ((lon % 360.0) + 360.0) % 360.0;
        return (lon, lat * 180.0 / Math.PI);
    }
}
