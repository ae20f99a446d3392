/*
 * Checks the catalogue loaded by Database.ReadData against the filters of Search.DoSearch, the
 * coordinate parsers and formatters of Coords, and the values each DSO derives. Most search tests
 * start from AllTypes, so only the field under test narrows the result. They then compare what
 * DoSearch returns with the same rule applied by hand to Database.DeepSkyObjects. Named picks one
 * object by a name component, and takes the Sun from Database.sunDSO because the Sun is not in
 * that list. Throughout, 1000 for magnitude and metallicity, 0 for age and an empty spectral type
 * stand for unknown data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

// The catalogue, the search rules, coordinates, and the computed values.
// Searches run on the real catalogue, loaded from Resources/ beside the test program.
public class CatalogueTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so ReadData runs before every test; this relies on
    /// repeated calls not adding entries, which the first test checks.
    /// </summary>
    public CatalogueTests()
    {
        Database.ReadData();
    }

    /// <summary>
    /// Every type is allowed and no other field is set, so the search returns the whole catalogue,
    /// as the unknown-values test confirms.
    /// </summary>
    private static SearchParameters AllTypes()
    {
        return new SearchParameters { objectTypes = DSO.AllTypes };
    }

    private static DSO Named(string name)
    {
        // Single throws unless exactly one object has this name as a component, so a name shared
        // by two entries fails the test here rather than in the assertion.
        return name == "Sun" ? Database.sunDSO : Database.DeepSkyObjects.Single(d => d.NameComps.Contains(name));
    }

    private static string FoundName(DSO dso)
    {
        // The component at SearchNameIndex; the name tests treat it as the name the search
        // matched.
        return dso.NameComps[dso.SearchNameIndex];
    }

    [Fact]
    public void ReadDataReadsOnceAndKeepsTheSunOutside()
    {
        int count = Database.DeepSkyObjects.Count;
        Database.ReadData();
        Assert.Equal(count, Database.DeepSkyObjects.Count);
        Assert.InRange(count, 400, 600);
        Assert.Equal(88, Database.ConstellationLabels.Count);
        Assert.Equal("Sun, Sol", Database.sunDSO.Names);
        Assert.DoesNotContain(Database.sunDSO, Database.DeepSkyObjects);
        // Looking an object up by its full name list and constellation must give the very instance
        // that Named finds.
        Assert.Same(Named("M 13"), Database.FindDSOWith(5, "M 13, NGC 6205, Hercules Globular Cluster", "Her"));
    }

    [Fact]
    public void TypeFilterKeepsOnlyThatType()
    {
        int type = (int)Database.ObjectTypes.DiffuseNebula;
        List<DSO> found = Search.DoSearch(new SearchParameters { objectTypes = new[] { type } });
        Assert.True(found.Count >= 3);
        Assert.All(found, d => Assert.Equal(type, d.Type));
        // The count check catches objects of the type that the search leaves out; the type check
        // on the line before only catches wrong ones.
        Assert.Equal(Database.DeepSkyObjects.Count(d => d.Type == type), found.Count);
    }

    [Theory]
    [InlineData("mag", 0, 2)]
    [InlineData("dist", 1e6, 2e7)]
    [InlineData("size", 60, 200)]
    [InlineData("ra", 5, 6)]
    [InlineData("dec", -90, -60)]
    [InlineData("age", 2000, 1e6)]
    [InlineData("metallicity", -3, -0.8)]
    public void EachRangeKeepsOnlyObjectsInside(string range, double min, double max)
    {
        SearchParameters p = AllTypes();
        Func<double, bool> inside = v => v >= min && v <= max;
        Func<DSO, bool> expected;
        switch (range)
        {
            case "mag": p.minMag = min; p.maxMag = max; expected = d => inside(d.Magnitude); break;
            case "dist": p.minDist = min; p.maxDist = max; expected = d => inside(d.Distance); break;
            case "size":
                p.minSize = min; p.maxSize = max;
                // An object is dropped only when both dimensions lie below min or both lie above
                // max. With min 60, width 50 and height 70 are kept, because one dimension is
                // inside.
                expected = d => !(d.ApparentWidth < min && d.ApparentHeight < min) && !(d.ApparentWidth > max && d.ApparentHeight > max);
                break;
            case "ra": p.minRa = min; p.maxRa = max; expected = d => inside(d.RA); break;
            case "dec": p.minDec = min; p.maxDec = max; expected = d => inside(d.Dec); break;
            // Age 0 marks an unknown age, which a set limit excludes even though 0 is not in this
            // range anyway.
            case "age": p.minAge = min; p.maxAge = max; expected = d => d.Age != 0 && inside(d.Age); break;
            // Metallicity 1000 marks an unknown value; it must be excluded here, not merely be
            // outside the range.
            default: p.minMetallicity = min; p.maxMetallicity = max; expected = d => d.Metallicity != 1000 && inside(d.Metallicity); break;
        }
        List<DSO> found = Search.DoSearch(p);
        Assert.NotEmpty(found);
        Assert.All(found, d => Assert.True(expected(d), d.Names));
        Assert.Equal(Database.DeepSkyObjects.Count(expected), found.Count);
    }

    [Fact]
    public void UnknownAgeAndMetallicityAreExcludedOnlyWhenALimitIsSet()
    {
        List<DSO> noLimits = Search.DoSearch(AllTypes());
        Assert.Equal(Database.DeepSkyObjects.Count, noLimits.Count);
        Assert.Contains(noLimits, d => d.Age == 0);
        Assert.Contains(noLimits, d => d.Metallicity == 1000);

        SearchParameters age = AllTypes();
        // A limit of 1e9 admits every known age, so anything removed can only be an unknown one.
        age.maxAge = 1e9;
        Assert.DoesNotContain(Search.DoSearch(age), d => d.Age == 0);

        SearchParameters metallicity = AllTypes();
        metallicity.minMetallicity = -1e9;
        Assert.DoesNotContain(Search.DoSearch(metallicity), d => d.Metallicity == 1000);
    }

    // The "|" before or after the text sets prefixSearch or suffixSearch (SearchPanelScript).
    [Theory]
    [InlineData("47", false, false, "NGC 147", null)]
    [InlineData("47", true, false, "47 Tucanae", "NGC 147")]
    [InlineData("47", false, true, "NGC 147", "47 Tucanae")]
    [InlineData("m 1", true, true, "M 1", "M 13")]
    public void NameMatchesAnywhereOrAsPrefixOrSuffix(string text, bool prefix, bool suffix, string present, string absent)
    {
        // Per the data rows, "47" anywhere finds NGC 147. As a prefix it keeps 47 Tucanae and
        // drops NGC 147, and as a suffix it does the reverse. "m 1" as both prefix and suffix
        // keeps M 1 but drops M 13.
        SearchParameters p = AllTypes();
        p.searchString = text;
        p.prefixSearch = prefix;
        p.suffixSearch = suffix;
        List<string> names = Search.DoSearch(p).Select(FoundName).ToList();
        Assert.Contains(present, names);
        if (absent != null)
        {
            Assert.DoesNotContain(absent, names);
        }
        // The text is given in lower case, so comparing it with each lowercased name makes the
        // check ignore case, as "m 1" matching "M 1" needs.
        Assert.All(names, n => Assert.True((!prefix || n.ToLower().StartsWith(text)) && (!suffix || n.ToLower().EndsWith(text)) && n.ToLower().Contains(text), n));
    }

    // What the panel's shortcut rewriting produces ("berk 12" to "berkeley 12", "col 399" to
    // "collinder 399", "sharpless 2-155" to "sh 2-155", "alpha centauri" to "alpha cen" ...) finds
    // a catalogue name; the rewriting itself runs inside SearchPanelScript.SearchClicked.
    [Theory]
    [InlineData("berkeley 12", "Berkeley 12")]
    [InlineData("berkeley12", null)]
    public void RewrittenShortcutsFindTheirCatalogueNames(string rewritten, string expected)
    {
        SearchParameters p = AllTypes();
        p.searchString = rewritten;
        List<string> names = Search.DoSearch(p).Select(FoundName).ToList();
        if (expected == null)
        {
            // Without the space nothing matches, so the search does not ignore spaces; that is why
            // the panel's rewriting must produce the spaced form.
            Assert.Empty(names);
        }
        else
        {
            Assert.Contains(expected, names);
        }
    }

    // The results panel sorts with SearchPanelScript's private comparer, reached here by reflection.
    [Fact]
    public void ResultsSortInNaturalOrder()
    {
        SearchParameters p = AllTypes();
        p.searchString = "m ";
        p.prefixSearch = true;
        List<DSO> found = Search.DoSearch(p);
        // Fails with a null type if the nested comparer is renamed or made public.
        Type comparerType = typeof(SearchPanelScript).GetNestedType("DSOComparer", BindingFlags.NonPublic);
        found.Sort((IComparer<DSO>)Activator.CreateInstance(comparerType));
        List<string> names = found.Select(FoundName).ToList();
        // Natural order puts M 2 before M 10, where plain ordinal string order would put "M 10"
        // first.
        Assert.True(names.IndexOf("M 2") < names.IndexOf("M 10"));
        // Assumes every prefix match of "m " is a Messier name of the form "M <number>"; any other
        // name makes the match empty and int.Parse throws.
        List<int> numbers = names.Select(n => int.Parse(Regex.Match(n, @"^M (\d+)$").Groups[1].Value)).ToList();
        Assert.Equal(numbers.OrderBy(n => n), numbers);
    }

    [Theory]
    [InlineData("5 35 17", 5.58806)]
    [InlineData("5:35:17", 5.58806)]
    [InlineData("5h35m17s", 5.58806)]
    [InlineData("5.588", 5.588)]
    public void ParseRaStrReadsHours(string text, double hours)
    {
        // Compared to 4 decimals: 5 35 17 gives 5 + 35/60 + 17/3600 = 5.588056 hours.
        Assert.Equal(hours, Coords.ParseRaStr(text), 4);
    }

    [Theory]
    [InlineData("-5 23 28", -5.39111)]
    [InlineData("-5:23", -5.38333)]
    [InlineData("-5.39", -5.39)]
    [InlineData("-0 30", -0.5)]
    [InlineData("+41 16 09", 41.26917)]
    public void ParseDecStrAppliesTheSignToEveryField(string text, double degrees)
    {
        // The sign covers all fields: -5 23 28 gives -(5 + 23/60 + 28/3600) = -5.39111. In "-0 30"
        // the sign is kept although the degrees are zero, giving -0.5.
        Assert.Equal(degrees, Coords.ParseDecStr(text), 4);
    }

    [Fact]
    public void ParseReturnsNaNForText()
    {
        Assert.True(double.IsNaN(Coords.ParseRaStr("abc")));
        Assert.True(double.IsNaN(Coords.ParseDecStr("-")));
    }

    [Theory]
    [InlineData(5.58806, -5.39111, "05h 35m 17s", "-05\u00b0 23' 28\"")]
    [InlineData(23.99999, 41.26917, "00h 00m 00s", "+41\u00b0 16' 09\"")]
    public void CoordinatesFormatToSexagesimal(double hours, double degrees, string ra, string dec)
    {
        // 23.99999 hours is 23h 59m 59.964s; rounding the seconds carries up to 24h, which wraps
        // to 00h 00m 00s.
        Assert.Equal(ra, Coords.ToHhmmss(hours));
        Assert.Equal(dec, Coords.ToDdmmss(degrees));
    }

    [Theory]
    [InlineData("M 13", 59.01, 40.91)]
    public void GalacticCoordinatesFollowFromRaAndDec(string name, double lon, double lat)
    {
        DSO dso = Named(name);
        // A tolerance of 0.05 degrees on each galactic coordinate.
        Assert.InRange(dso.GalLon, lon - 0.05, lon + 0.05);
        Assert.InRange(dso.GalLat, lat - 0.05, lat + 0.05);
    }

    [Fact]
    public void TrueSizeFollowsFromApparentSizeAndDistance()
    {
        DSO m13 = Named("M 13");  // 20' at 22,200 ly
        // 22,200 ly times 20 arcminutes in radians (0.0058178) gives about 129.16 ly; equal width
        // and height give equal true sizes.
        Assert.InRange(m13.TrueWidth, 129.0, 129.4);
        Assert.Equal(m13.TrueWidth, m13.TrueHeight);
        Assert.Equal(0, Named("Sirius").TrueWidth);
    }

    [Theory]
    [InlineData("Sirius", 1.43, 22.9)]
    [InlineData("Sun", 4.83, 1.0)]
    [InlineData("Berkeley 12", 1000, 0)]
    public void AbsoluteMagnitudeAndLuminosityFollowFromMagnitudeAndDistance(string name, double absoluteMag, double luminosity)
    {
        DSO dso = Named(name);
        // AbsoluteMag is checked to one decimal, and Luminosity to within 3 percent in units where
        // the Sun gives 1.0. For Berkeley 12 the unknown magnitude 1000 passes through as 1000,
        // and the range 0 to 0 demands a luminosity of exactly 0.
        Assert.Equal(absoluteMag, dso.AbsoluteMag, 1);
        Assert.InRange(dso.Luminosity, luminosity * 0.97, luminosity * 1.03);
    }

    [Fact]
    public void UnknownValuesStayUnknown()
    {
        DSO cluster = Named("Berkeley 12");
        // The unknown markers survive loading: 1000 for magnitude and metallicity, 0 for age, and
        // an empty spectral type for M 31, while a known spectral type is kept as written.
        Assert.Equal(1000, cluster.Magnitude);
        Assert.Equal(1000, cluster.Metallicity);
        Assert.Equal(0, cluster.Age);
        DSO galaxy = Named("M 31");
        Assert.Equal("", galaxy.SpectralType);
        Assert.Equal(1000, galaxy.Metallicity);
        Assert.Equal("M1-2Ia-Iab", Named("Betelgeuse").SpectralType);
    }
}
