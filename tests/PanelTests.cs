/*
 * Drives the program through the Player harness with scripted console commands and checks the
 * printed dumps for search, result actions, object info and the menu cells. Every script begins
 * with Start, which waits two seconds and presses Escape to close the quick start panel that a
 * fresh home shows. A bare screen command yields one chunk that Player.Screens collects. A named
 * screen command is found by splitting the output on its echoed line, so each piece runs from that
 * echo to the next one. Some expected counts come from Database.ReadData, loaded in the test
 * process itself.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Search, results, object info, the menus and the views.</summary>
public class PanelTests
{
    private const string Start = "wait 2\nkey Escape";

    /// <summary>
    /// Counts non-overlapping literal occurrences of part. Regex.Escape stops characters such as
    /// '.' or '(' from acting as pattern syntax. It is used to prove that exactly 200 result cells
    /// are printed.
    /// </summary>
    private static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    [Fact]
    public void SearchFindsByShortcutTypeRangeAndConstellationAndListsInNaturalOrder()
    {
        using var player = new Player();
        // Five searches, each followed by a results dump and Back: a name fragment, a designation,
        // a text starting with '|', a filtered query, and a reset query. The constellation option
        // index is one past the name's position in ConstellationNames, so Ophiuchus is picked by
        // its array index plus one.
        string output = player.Run(string.Join("\n", Start,
            "click Search Tool", "type Name Field berk 12", "enter Name Field", "frames 2", "screen Search Results Panel", "click Back Button",
            "type Name Field alpha orionis", "enter Name Field", "frames 2", "screen Search Results Panel", "click Back Button",
            "type Name Field |47", "enter Name Field", "frames 2", "screen Search Results Panel", "click Back Button",
            "type Name Field m", "click Stars", "click OB Associations", "click Open Clusters", "click Diffuse Nebulae",
            "click Planetary Nebulae", "click Galaxies", "type Mag Min 6.6",
            "choose Constellation Dropdown " + (System.Array.IndexOf(ConstellationData.ConstellationNames, "Ophiuchus") + 1),
            "click Search Button", "frames 2", "screen Search Results Panel", "click Back Button",
            "click Reset Button", "click Search Button", "frames 2", "screen Search Results Panel"));
        // Skip(1) drops the text before the first dump. results[i] therefore runs from the i-th
        // named dump to the next one, including the commands echoed after it.
        string[] results = output.Split("> screen Search Results Panel").Skip(1).ToArray();
        Assert.Contains("\"1 Objects Found\"", results[0]);
        Assert.Contains("Name \"Berkeley 12\"", results[0]);
        Assert.Contains("Icon image Images/IMG_OpenCluster", results[0]);
        Assert.Contains("Name \"Alpha Ori\"", results[1]);
        Assert.Contains("\"1 Objects Found\"", results[2]);
        Assert.Contains("Name \"47 Tucanae\"", results[2]);
        // Globular clusters in Ophiuchus fainter than magnitude 6.6, by their M numbers
        Assert.Contains("\"3 Objects Found\"", results[3]);
        // [^$]* crosses newlines, which '.' would not, so the order M 10, M 12, M 107 is checked
        // across lines. Plain string order would put M 107 before M 12, so this proves numeric
        // ordering.
        Assert.Matches("Name \"M 10\"[^$]*Name \"M 12\"[^$]*Name \"M 107\"", results[3]);
        // Loads the same catalogue here so the reset search can be compared with the full object
        // count.
        Database.ReadData();
        // The doubled backslash matches a literal backslash-n, the form in which the dump prints a
        // line break inside a text.
        Assert.Contains(Database.DeepSkyObjects.Count + " Objects Found\\n<size=24>(First 200 displayed)", results[4]);
        // Every object matches after Reset, but only 200 rows are built.
        Assert.Equal(200, Count(results[4], "DSO Cell"));
    }

    [Fact]
    public void ResultsAddReplaceAndRemoveTheirObjectsAndARowOpensItsInfo()
    {
        using var player = new Player();
        // The same search is run again before each action, so every action works on an identical
        // result list.
        string find = "click Search Tool\ntype Name Field ngc 7\nenter Name Field\nframes 2";
        var screens = Player.Screens(player.Run(string.Join("\n", Start,
            find, "screen Search Results Panel", "click Add All", "frames 2", "screen",
            find, "click Replace All", "frames 2", "screen",
            find, "click Remove All", "frames 2", "screen",
            find, "click NGC 7000", "frames 2", "screen")));
        // The start shows 35 globulars. Add All keeps 35 and adds 2 emission nebulae, so the 3
        // globulars found were already shown. Replace All leaves just 3 and 2, and Remove All
        // takes both to 0. The trailing space keeps "35" from matching "350".
        Assert.Contains("particles Globular Clusters 35 ", screens[0]);
        Assert.Contains("particles Emission Nebulae 2 ", screens[0]);
        Assert.Contains("particles Globular Clusters 3 ", screens[1]);
        Assert.Contains("particles Emission Nebulae 2 ", screens[1]);
        Assert.Contains("particles Globular Clusters 0 ", screens[2]);
        Assert.Contains("particles Emission Nebulae 0 ", screens[2]);
        Assert.Contains("Title \"NGC 7000\"", screens[3]);
        Assert.Contains("Value Text \"NGC 7000, North America Nebula", screens[3]);
    }
}

/// <summary>
/// Object info actions per selection and platform, and the Visibility and Labels menu cells.
/// </summary>
public class InfoAndMenuTests
{
    private const string Start = "wait 2\nkey Escape";

    [Fact]
    public void ObjectInfoOffersOnlyTheActionsThatApplyAndSearchesTheWeb()
    {
        using var player = new Player();
        // Screens: 0 is info for the start selection M 13; 1 follows Search Web and Remove; 2 is
        // info again; 3 follows Add; 4 is info after picking a Messier view.
        string output = player.Run(string.Join("\n", Start,
            "click Info Tool", "frames 2", "screen", "click Search Web Button", "click Remove Button", "frames 2", "screen",
            "click Info Tool", "frames 2", "screen", "click Add Button", "frames 2", "screen",
            "click Views Tool", "click Messier", "click Messier Galaxies", "click Info Tool", "frames 2", "screen"));
        var screens = Player.Screens(output);
        Assert.Contains("Title \"M 13\"", screens[0]);
        // M 13 is already shown, so Add is disabled and Remove is enabled; the default platform
        // has no Stargazing App Button.
        Assert.Contains("Add Button image #33334C [button, disabled]", screens[0]);
        Assert.Contains("Remove Button image #33334C [button]", screens[0]);
        Assert.DoesNotContain("Stargazing App Button", screens[0]);
        // The query joins the object's names and types, with spaces encoded as '+' and commas as
        // '%2C'.
        Assert.Contains("OpenURL: https://duckduckgo.com/?q=M+13%2C+NGC+6205%2C+Hercules+Globular+Cluster+Globular+Cluster", output);
        Assert.Contains("particles Globular Clusters 34 ", screens[1]);
        Assert.Contains("Add Button image #33334C [button]", screens[2]);
        // Once M 13 is removed, Add becomes enabled and Center becomes disabled.
        Assert.Contains("Center Button image #33334C [button, disabled]", screens[2]);
        Assert.Contains("particles Globular Clusters 35 ", screens[3]);
        Assert.Contains("Title \"The Galaxy\"", screens[4]);
        Assert.Contains("Description \"\\nThe Milky Way", screens[4]);
        Assert.DoesNotContain("Info Toolbar", screens[4]);

        // A separate run on the iPhone platform shows the Stargazing App Button, which opens a
        // skyobject URL with the percent-encoded name.
        using var iPhone = new Player();
        string apple = iPhone.Run(Start + "\nclick Info Tool\nclick Stargazing App Button", "--platform", "IPhonePlayer");
        Assert.Contains("OpenURL: skyobject://M%2013", apple);
    }

    [Fact]
    public void EachVisibilityCellShowsItsPartAndTheFPSDisplay()
    {
        using var player = new Player();
        string[] parts = { "Galactic Axes", "Thin Disk", "Thick Disk", "Galactic Bulge", "Stellar Halo", "Dark Matter Halo" };
        // Each of the six parts is clicked once to show it and again later to hide it. Scale
        // Deep-Sky Objects is dumped both before and after its own click.
        string output = player.Run(string.Join("\n", Start, "click Menu Tool", "click Visibility", "screen Scale Deep-Sky Objects",
            string.Join("\n", parts.Select(p => "click " + p)), "click Scale Deep-Sky Objects", "click Show FPS", "frames 2",
            "screen Scale Deep-Sky Objects", "screen",
            string.Join("\n", parts.Select(p => "click " + p)), "frames 2", "screen"));
        var screens = Player.Screens(output);
        foreach (string part in parts)
        {
            Assert.Contains("object " + part + " at", screens[0]);
            Assert.DoesNotContain("object " + part + " at", screens[1]);
        }
        Assert.Contains("FPS Label", screens[0]);
        // scaleCell[1] holds the cell before its click, so it carries a check. scaleCell[2] is cut
        // at the next '==' header, so only the cell's lines after the click are searched.
        string[] scaleCell = output.Split("> screen Scale Deep-Sky Objects");
        Assert.Contains("Check", scaleCell[1]);
        Assert.DoesNotContain("Check", scaleCell[2].Split("==")[0]);
    }

    [Fact]
    public void EachLabelsCellAndSliderLabelsItsObjectsAndRemoveAllClearsThem()
    {
        using var player = new Player();
        // Screens: 0 is the Orion view; 1 follows a bright star limit of 1, deep-sky labels at
        // limit 20, arm labels, constellation names and sectors; 2 follows Label Bright Stars off
        // and Remove All Labels.
        var screens = Player.Screens(player.Run(string.Join("\n", Start,
            "click Views Tool", "click Constellations", "click Orion", "frames 2", "screen",
            "click Menu Tool", "click Labels", "slide Bright Star Limit Slider 1", "click Label Deep-Sky Objects",
            "slide Deep-Sky Limit Slider 20", "click Label Spiral Arms", "click Constellation Labels in Galaxy View",
            "click Constellation Sectors", "frames 2", "screen",
            "click Label Bright Stars", "click Remove All Labels", "frames 2", "screen")));
        Assert.Contains("label \"Bellatrix\"", screens[0]);
        // At limit 1 Bellatrix loses its label while Rigel keeps its label.
        Assert.DoesNotContain("label \"Bellatrix\"", screens[1]);
        Assert.Contains("label \"Rigel\"", screens[1]);
        Assert.Contains("label \"Perseus Arm\"", screens[1]);
        Assert.Contains("label \"Orion\"", screens[1]);
        Assert.Contains("object Constellation Sectors", screens[1]);
        Assert.DoesNotContain("label \"Rigel\"", screens[2]);
    }
}
