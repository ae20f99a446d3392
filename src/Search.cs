/*
 * Filters the global Database.DeepSkyObjects list against a SearchParameters bundle and returns
 * the objects that pass, in database order. DoSearch applies the type, range and constellation
 * tests in turn and drops an object at its first failure. It then matches the lowercased search
 * string against each name component and writes the index of the matching component into the
 * object's SearchNameIndex, which the sorter and results panel read later. FindObjectsByName
 * instead does exact, case-insensitive lookups by name.
 */
using System.Collections.Generic;

// Search parameters

public class SearchParameters
{
    public string searchString = "";
    public bool prefixSearch;
    public bool suffixSearch;
    /// <summary>
    /// An empty array lets no object through, because DoSearch requires the object's type to appear
    /// here.
    /// </summary>
    public int[] objectTypes = {};
    /// <summary>
    /// Each bound defaults to the extreme double value, so an unset bound rejects nothing; the age
    /// and metallicity tests also compare against these exact defaults to tell whether a limit was
    /// set.
    /// </summary>
    public double minMag = System.Double.MinValue;
    public double maxMag = System.Double.MaxValue;
    public double minDist = System.Double.MinValue;
    public double maxDist = System.Double.MaxValue;
    public double minSize = System.Double.MinValue;
    public double maxSize = System.Double.MaxValue;
    public double minRa = System.Double.MinValue;
    public double maxRa = System.Double.MaxValue;
    public double minDec = System.Double.MinValue;
    public double maxDec = System.Double.MaxValue;
    public double minAge = System.Double.MinValue;
    public double maxAge = System.Double.MaxValue;
    public double minMetallicity = System.Double.MinValue;
    public double maxMetallicity = System.Double.MaxValue;
    /// <summary>
    /// Empty means any constellation; otherwise it must equal the object's Constellation string
    /// exactly.
    /// </summary>
    public string constellationAbbr = "";
}

public static class Search
{
    /// <summary>
    /// Writes SearchNameIndex only on objects it adds: -1 when the search string is empty,
    /// otherwise the index of the first name component that matched.
    /// </summary>
    public static List<DSO> DoSearch(SearchParameters parameters)
    {
        List<DSO> searchResults = new List<DSO>();

        string lowercaseTargetStr = parameters.searchString.ToLower();
        foreach (DSO dso in Database.DeepSkyObjects)
        {
            bool objectTypeOk = false;
            foreach (int objectType in parameters.objectTypes)
            {
                if (dso.Type == objectType)
                {
                    objectTypeOk = true;
                    break;
                }
            }
            if (!objectTypeOk)
            {
                continue;
            }

            // Magnitude
            if (dso.Magnitude < parameters.minMag || dso.Magnitude > parameters.maxMag)
            {
                continue;
            }

            // Distance
            if (dso.Distance < parameters.minDist || dso.Distance > parameters.maxDist)
            {
                continue;
            }

            // Angular size (horizontal or vertical)
            if (dso.ApparentWidth < parameters.minSize && dso.ApparentHeight < parameters.minSize)
            {
                // An object fails the minimum only if both dimensions are below it, so one large
                // enough side passes: width 10, height 2 with minSize 5 survives. Likewise the
                // maximum rejects only when both sides exceed it.
                continue;
            }
            if (dso.ApparentWidth > parameters.maxSize && dso.ApparentHeight > parameters.maxSize)
            {
                continue;
            }

            // RA
            if (dso.RA < parameters.minRa || dso.RA > parameters.maxRa)
            {
                continue;
            }

            // Dec
            if (dso.Dec < parameters.minDec || dso.Dec > parameters.maxDec)
            {
                continue;
            }

            // Age - objects of unknown age (0) only pass when no age limits are set
            if ((parameters.minAge != System.Double.MinValue || parameters.maxAge != System.Double.MaxValue) && dso.Age == 0.0)
            {
                continue;
            }
            if (dso.Age < parameters.minAge || dso.Age > parameters.maxAge)
            {
                continue;
            }

            // Metallicity - objects of unknown metallicity (1000) only pass when no metallicity limits are set
            if ((parameters.minMetallicity != System.Double.MinValue || parameters.maxMetallicity != System.Double.MaxValue) && dso.Metallicity == 1000.0)
            {
                continue;
            }
            if (dso.Metallicity < parameters.minMetallicity || dso.Metallicity > parameters.maxMetallicity)
            {
                continue;
            }

            // Constellations
            if (parameters.constellationAbbr.Length > 0 && parameters.constellationAbbr != dso.Constellation)
            {
                continue;
            }

            // Empty search string means return all that meet the above criteria
            if (lowercaseTargetStr.Length == 0)
            {
                searchResults.Add(dso);
                // -1 tells the comparer and the results panel to show DisplayName instead of a
                // name component.
                dso.SearchNameIndex = -1;
            }
            else
            {
                for (int i = 0; i < dso.NameComps.Count; i++)
                {
                    string lowercaseName = dso.NameComps[i].ToLower();
                    // With both prefix and suffix set, the component must start and end with the
                    // target: for target "m 31", "m 31" passes but "m 31a" fails. In every mode
                    // only the first matching component is recorded, then the loop stops.
                    if (parameters.prefixSearch)
                    {
                        if (!lowercaseName.StartsWith(lowercaseTargetStr))
                        {
                            continue;
                        }
                        if (parameters.suffixSearch)
                        {
                            if (!lowercaseName.EndsWith(lowercaseTargetStr))
                            {
                                continue;
                            }
                            searchResults.Add(dso);
                            dso.SearchNameIndex = i;
                            break;
                        }
                        else
                        {
                            searchResults.Add(dso);
                            dso.SearchNameIndex = i;
                            break;
                        }
                    }
                    else if (parameters.suffixSearch)
                    {
                        if (!lowercaseName.EndsWith(lowercaseTargetStr))
                        {
                            continue;
                        }
                        searchResults.Add(dso);
                        dso.SearchNameIndex = i;
                        break;
                    }
                    else if (lowercaseName.Contains(lowercaseTargetStr))
                    {
                        // With neither flag set, any substring match counts.
                        searchResults.Add(dso);
                        dso.SearchNameIndex = i;
                        break;
                    }
                }
            }
        }

        return searchResults;
    }

    /// <summary>
    /// Returns each object at most once, in database order, when any of its name components equals
    /// any of the given names ignoring case; the inner break and the found flag stop further checks
    /// for that object.
    /// </summary>
    public static List<DSO> FindObjectsByName(string[] names)
    {
        List<DSO> dsos = new List<DSO>();
        foreach (DSO dso in Database.DeepSkyObjects)
        {
            bool found = false;
            foreach (string name in names)
            {
                string lowerName = name.ToLower();
                foreach (string lowerDsoName in dso.NameComps)
                {
                    if (lowerName == lowerDsoName.ToLower())
                    {
                        dsos.Add(dso);
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    break;
                }
            }
        }
        return dsos;
    }
}
