/*
 * Search form panel that reads the type check cells, numeric range fields, RA/Dec fields,
 * constellation dropdown and search box, and turns them into a SearchParameters. It runs
 * Search.DoSearch, sorts the results naturally by the name shown for each object, and pushes a new
 * results panel onto OurGalaxy's modal stack. Before searching, the typed text is normalised: '|'
 * markers become prefix or suffix flags, catalog prefixes typed without a space get one, listed
 * abbreviations are expanded, and genitive constellation names are shortened to abbreviations.
 * Start registers the range fields with the base class keyboard handling and resets the form.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class SearchPanelScript : PanelScript
{
    /// <summary>
    /// Entries are tried in order, each against the current string, and a prefix applies only when
    /// a digit comes right after it. So "ngc7000" becomes "ngc 7000", and "col12" is skipped by "c"
    /// (next char 'o') and handled by "col".
    /// </summary>
    static readonly string[] CatalogsNeedingSpace = { "m", "c", "col", "tr", "ngc", "ic", "abell", "hd", "hr", "ugc", "eso", "and", "stock", "berkeley", "king", "pal", "terzan", "hp", "djorg", "uks", "arp", "ddo" };
    // Strings needing substitution, along with their replacements.
    static readonly Dictionary<string, string> SubstitutionDict = new Dictionary<string, string>
    {
        { "cederblad", "ced" },
        { "sharpless", "sh" },
        { "berk ", "berkeley " },
        { "biur ", "biurakan " },
        { "tr ", "trumpler " },
        { "cz ", "czernik " },
        { "col ", "collinder " },   // col clashes with caldwell, which you can still get by using c
        { "cr ", "collinder " },
        { "c ", "caldwell " },
        { "do ", "dolidze " },
        { "mel ", "melotte " },
        { "mrk ", "markarian " },
        { "ru ", "ruprecht " },
        { "tom ", "tombaugh " }
    };

    public GameObject searchResultsPanelPrefab;
    public InputField searchInputField;
    public CheckedCellScript checkedStarsScript;
    public CheckedCellScript checkedOBAssocScript;
    public CheckedCellScript checkedOCScript;
    public CheckedCellScript checkedDNScript;
    public CheckedCellScript checkedPNScript;
    public CheckedCellScript checkedGCScript;
    public CheckedCellScript checkedGlxScript;
    public InputField magRangeMin;
    public InputField magRangeMax;
    public InputField distRangeMin;
    public InputField distRangeMax;
    public InputField sizeRangeMin;
    public InputField sizeRangeMax;
    public InputField raRangeMin;
    public InputField raRangeMax;
    public InputField decRangeMin;
    public InputField decRangeMax;
    public InputField ageRangeMin;
    public InputField ageRangeMax;
    public InputField metallicityRangeMin;
    public InputField metallicityRangeMax;
    public TMP_Dropdown constellationDropdown;
    public GameObject constellationTemplate;

    /// <summary>
    /// Toggles the tapped type cell; clicks on objects without a CheckedCellScript are ignored.
    /// </summary>
    public override void CellClicked(GameObject cell)
    {
        CheckedCellScript cellScript = cell.GetComponent<CheckedCellScript>();
        if (cellScript != null)
        {
            cellScript.IsChecked = !cellScript.IsChecked;
        }
    }

    /// <summary>
    /// True when the character right after the prefix is a digit: "m31" with "m" checks '3' and
    /// returns true, while text no longer than the prefix returns false. The caller checks the
    /// prefix itself.
    /// </summary>
    private static bool NumberFollowsCatalog(string text, string catStr)
    {
        if (text.Length > catStr.Length)
        {
            char ch = text[catStr.Length];
            return ch >= '0' && ch <= '9';
        }
        return false;
    }

    /// <summary>
    /// Finds form controls by tag rather than through the serialized fields. It clears every field
    /// tagged SearchInputField, checks every type cell, and sets the first tagged dropdown to entry
    /// 0, which SearchClicked treats as any constellation.
    /// </summary>
    public void ResetClicked()
    {
        foreach (GameObject cell in GameObject.FindGameObjectsWithTag("SearchInputField"))
        {
            cell.GetComponent<InputField>().text = "";
        }
        foreach (GameObject cell in GameObject.FindGameObjectsWithTag("SearchToggle"))
        {
            cell.GetComponent<CheckedCellScript>().IsChecked = true;
        }
        GameObject[] dropdowns = GameObject.FindGameObjectsWithTag("SearchDropdown");
        dropdowns[0].GetComponent<TMP_Dropdown>().value = 0;
    }
 
    /// <summary>
    /// Parameters are only as restrictive as the form: unchecked types drop out, and range boxes
    /// left empty or unparsable keep the unbounded defaults.
    /// </summary>
    public void SearchClicked()
    {
        // This is where all stars/objects are filtered through our constraints.
        SearchParameters searchParams = new SearchParameters();
        List<int> types = new List<int>();
        if (checkedStarsScript.IsChecked)
        {
            types.Add((int)Database.ObjectTypes.Star);
        }
        if (checkedOBAssocScript.IsChecked)
        {
            types.Add((int)Database.ObjectTypes.OBAssociation);
        }
        if (checkedOCScript.IsChecked)
        {
            types.Add((int)Database.ObjectTypes.OpenCluster);
        }
        if (checkedDNScript.IsChecked)
        {
            types.Add((int)Database.ObjectTypes.DiffuseNebula);
        }
        if (checkedPNScript.IsChecked)
        {
            types.Add((int)Database.ObjectTypes.PlanetaryNebula);
        }
        if (checkedGCScript.IsChecked)
        {
            types.Add((int)Database.ObjectTypes.GlobularCluster);
        }
        if (checkedGlxScript.IsChecked)
        {
            types.Add((int)Database.ObjectTypes.Galaxy);
        }
        // If every type cell is unchecked, this array is empty and the search returns nothing.
        searchParams.objectTypes = types.ToArray();
 
        double magMin;
        if (double.TryParse(magRangeMin.text, out magMin))
        {
            searchParams.minMag = magMin;
        }
        double magMax;
        if (double.TryParse(magRangeMax.text, out magMax))
        {
            searchParams.maxMag = magMax;
        }

        double distMin;
        if (double.TryParse(distRangeMin.text, out distMin))
        {
            searchParams.minDist = distMin;
        }
        double distMax;
        if (double.TryParse(distRangeMax.text, out distMax))
        {
            searchParams.maxDist = distMax;
        }

        double sizeMin;
        if (double.TryParse(sizeRangeMin.text, out sizeMin))
        {
            searchParams.minSize = sizeMin;
        }
        double sizeMax;
        if (double.TryParse(sizeRangeMax.text, out sizeMax))
        {
            searchParams.maxSize = sizeMax;
        }

        // RA and Dec bounds come from the Coords parsers instead of TryParse, and only when the
        // box has text; whatever the parser returns becomes the bound.
        if (raRangeMin.text?.Length > 0)
        {
            searchParams.minRa = Coords.ParseRaStr(raRangeMin.text);
        }
        if (raRangeMax.text?.Length > 0)
        {
            searchParams.maxRa = Coords.ParseRaStr(raRangeMax.text);
        }

        if (decRangeMin.text?.Length > 0)
        {
            searchParams.minDec = Coords.ParseDecStr(decRangeMin.text);
        }
        if (decRangeMax.text?.Length > 0)
        {
            searchParams.maxDec = Coords.ParseDecStr(decRangeMax.text);
        }

        double ageMin;
        if (double.TryParse(ageRangeMin.text, out ageMin))
        {
            searchParams.minAge = ageMin;
        }
        double ageMax;
        if (double.TryParse(ageRangeMax.text, out ageMax))
        {
            searchParams.maxAge = ageMax;
        }

        double metallicityMin;
        if (double.TryParse(metallicityRangeMin.text, out metallicityMin))
        {
            searchParams.minMetallicity = metallicityMin;
        }
        double metallicityMax;
        if (double.TryParse(metallicityRangeMax.text, out metallicityMax))
        {
            searchParams.maxMetallicity = metallicityMax;
        }

        int which = constellationDropdown.value;
        // Entry 0 is the no-constellation choice, so entry n maps to ConstellationNames[n - 1].
        if (which > 0)
        {
            string name = ConstellationData.ConstellationNames[which - 1];
            searchParams.constellationAbbr = ConstellationData.AbbreviationForConstellation(name);
        }
 
        // Worked example: "|ngc7000" sets prefixSearch, loses its '|' to become "ngc7000", then
        // gains a space as "ngc 7000" before the search runs.
        string targetStr = searchInputField.text.ToLower();
        if (targetStr.StartsWith("|"))
        {
            searchParams.prefixSearch = true;
        }
        if (targetStr.EndsWith("|"))
        {
            searchParams.suffixSearch = true;
        }
        // Every '|' in the string is removed, not just the ones at the ends.
        if (searchParams.prefixSearch || searchParams.suffixSearch)
        {
            targetStr = targetStr.Replace("|", "");
        }
        foreach (string curStr in CatalogsNeedingSpace)
        {
            if (targetStr.StartsWith(curStr) && NumberFollowsCatalog(targetStr, curStr))
            {
                targetStr = targetStr.Replace(curStr, curStr + " ");
            }
        }
        // Each key that starts the current string is replaced, so "tr14" becomes "tr 14" above and
        // then "trumpler 14" here, and "cr 24" and "col 24" both become "collinder 24". Most keys
        // end in a space, so they match only a prefix set apart from what follows.
        foreach (KeyValuePair<string, string> entry in SubstitutionDict)
        {
            if (targetStr.StartsWith(entry.Key))
            {
                targetStr = targetStr.Replace(entry.Key, entry.Value);
            }
        }
        // The genitive name and abbreviation arrays are read at the same index, so they must stay
        // parallel; the replacement applies anywhere in the string.
        for (var i = 0; i < ConstellationData.GenitiveConstellationNames.Length; i++)
        {
            targetStr = targetStr.Replace(ConstellationData.GenitiveConstellationNames[i].ToLower(), ConstellationData.ConstellationAbbrs[i].ToLower());
        }
        searchParams.searchString = targetStr;
        List<DSO> searchResults = Search.DoSearch(searchParams);
        // Sorting must follow DoSearch because the comparer reads the SearchNameIndex values that
        // DoSearch has just written.
        SortResults(searchResults, searchParams);

        // A new results panel is created for each search and pushed as a modal before it receives
        // the list.
        GameObject resultsPanel = Instantiate(searchResultsPanelPrefab);
        OurGalaxy.instance.PushModal(resultsPanel);
        SearchResultsPanelScript resultsPanelScript = resultsPanel.GetComponent<SearchResultsPanelScript>();
        resultsPanelScript.SetSearchResults(searchResults);

        OurGalaxy.instance.AskForReview();
    }

    /// <summary>
    /// Runs a search when editing of the search box ends, but not when the box is empty.
    /// </summary>
    public void SearchEndEdit()
    {
        if (searchInputField.text.Length > 0)
        {
            SearchClicked();
        }
    }
    
    /// <summary>
    /// Sorts in place, so the list later handed to the results panel is already ordered.
    /// </summary>
    private void SortResults(List<DSO> searchResults, SearchParameters searchParams)
    {
        DSOComparer comparer = new DSOComparer { searchStr = searchParams.searchString };
        searchResults.Sort(comparer);
    }

    public void Start()
    {
        // Only the range fields get the keyboard slide-up handling from PanelScript; the main
        // search box is not in this list.
        inputFields = new List<InputField>
        {
            magRangeMin,
            magRangeMax,
            distRangeMin,
            distRangeMax,
            sizeRangeMin,
            sizeRangeMax,
            raRangeMin,
            raRangeMax,
            decRangeMin,
            decRangeMax,
            ageRangeMin,
            ageRangeMax,
            metallicityRangeMin,
            metallicityRangeMax
        };

        if (Utility.NightVision)
        {
            Utility.ColorizeForNightVision(constellationTemplate);
        }

        // Resetting on start leaves every type checked and every range empty, so a first search is
        // limited only by the typed name.
        ResetClicked();
        if (!Application.isMobilePlatform)
        {
            // Desktop users can type without clicking the box first; mobile platforms skip this
            // step.
            EventSystem.current.SetSelectedGameObject(searchInputField.gameObject);
        }
    }

    public void StartEdit()
    {
    }

    /// <summary>
    /// Natural sort on the name each result displays: the matched component, or DisplayName when
    /// SearchNameIndex is -1, trimmed and lowercased. Both strings are split into alternating runs
    /// of digits and non-digits. Digit runs compare as integers and others as strings, and the
    /// first difference decides. Example: "ngc 224" and "ngc 31" tie on "ngc ", then 31 sorts
    /// before 224, where a plain string compare would put 224 first.
    /// </summary>
    private class DSOComparer : IComparer<DSO>
    {
        public string searchStr;
 
        public int Compare(DSO dso1, DSO dso2)
        {
            string s1 = (dso1.SearchNameIndex < 0 ? dso1.DisplayName : dso1.NameComps[dso1.SearchNameIndex]).Trim().ToLower();
            string s2 = (dso2.SearchNameIndex < 0 ? dso2.DisplayName : dso2.NameComps[dso2.SearchNameIndex]).Trim().ToLower();
 
            int len1 = s1.Length;
            int len2 = s2.Length;
            int index1 = 0;
            int index2 = 0;
            while (index1 < len1 && index2 < len2)
            {
                char ch1 = s1[index1];
                char ch2 = s2[index2];
                
                // Grab the alphanumeric sequences from each string
                char[] space1 = new char[len1];
                int loc1 = 0;
                char[] space2 = new char[len2];
                int loc2 = 0;
                // A run extends while each character's digit status matches that of the run's
                // first character, and stops at the end of the string.
                do
                {
                    space1[loc1++] = ch1;
                    index1++;
                    if (index1 >= len1)
                        break;
                    ch1 = s1[index1];
                } while (char.IsDigit(ch1) == char.IsDigit(space1[0]));
                do
                {
                    space2[loc2++] = ch2;
                    index2++;
                    if (index2 >= len2)
                        break;
                    ch2 = s2[index2];
                } while (char.IsDigit(ch2) == char.IsDigit(space2[0]));
                
                // Convert the alphanumeric sequences to strings
                var str1 = new string(space1);
                var str2 = new string(space2);

                int result;
 
                // If both sequences are numeric, parse as int then compare; otherwise, compare strings
                if (char.IsDigit(space1[0]) && char.IsDigit(space2[0]))
                {
                    // Digit runs are parsed as int, so a run beyond int range makes int.Parse
                    // throw.
                    int thisNumericChunk = int.Parse(str1);
                    int thatNumericChunk = int.Parse(str2);
                    result = thisNumericChunk.CompareTo(thatNumericChunk);
                }
                else
                {
                    result = str1.CompareTo(str2);
                }
 
                if (result != 0)
                {
                    return result;
                }
            }
            // Every compared run tied, so the shorter string sorts first: "m 3" before "m 3a".
            return len1 - len2;
        }
    }
}
