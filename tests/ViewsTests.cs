/*
 * Opens one view from each views panel with the same four steps and checks the dumped particle
 * counts, camera and labels. It also checks that a view's info text edited in the program is
 * written under the home's Info/Builtin folder and read back on the next start in the same home.
 */
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The views chooser, one view of each views panel, and a view's info text.</summary>
public class ViewsTests
{
    private const string Start = "wait 2\nkey Escape";

    /// <summary>
    /// Opens the Views panel, a panel and a view, lets two frames pass, then dumps. There is one
    /// bare screen per view, so screens[i] is the i-th view.
    /// </summary>
    private static string View(string panel, string view) => $"click Views Tool\nclick {panel}\nclick {view}\nframes 2\nscreen";

    [Fact]
    public void EachViewsPanelShowsItsObjectsWithItsCameraAndLabels()
    {
        using var player = new Player();
        string output = player.Run(string.Join("\n", Start,
            View("Messier", "Messier Globular Clusters"),
            View("Galaxies", "Leo Triplet Group"),
            View("Constellations", "Orion"),
            View("Diffuse Nebulae", "Reflection Nebulae"),
            View("Globular Clusters", "Core-Collapsed Globulars"),
            View("OB Associations", "All OB Associations"),
            View("Open Clusters", "Young Open Clusters"),
            View("Constellations", "Hercules"),
            View("Constellations", "Draco"),
            "click Views Tool", "click Constellations", "click Orion Info", "frames 2", "screen Info Text"));
        var screens = Player.Screens(output);
        Assert.Contains("camera at (0, -165000, -5000)", screens[0]);
        Assert.Contains("particles Globular Clusters 20 ", screens[0]);
        Assert.Contains("label \"M 13\"", screens[0]);
        Assert.Contains("particles Galaxies 3 ", screens[1]);
        Assert.Contains("label \"M 66\" #00FF00", screens[1]);
        Assert.Contains("label \"NGC 3628\" #BFBF00", screens[1]);
        Assert.Contains("particles Stars 8 ", screens[2]);
        Assert.Contains("label \"Sun\" #00FF00", screens[2]);
        Assert.Contains("label \"Rigel\"", screens[2]);
        Assert.Contains("particles Reflection Nebulae 9 ", screens[3]);
        Assert.Contains("label \"NGC 6974\"", screens[3]);
        Assert.Contains("particles Globular Clusters 13 ", screens[4]);
        Assert.Contains("particles OB Associations 10 ", screens[5]);
        Assert.Contains("particles Open Clusters 18 ", screens[6]);
        // Hercules and Draco each show their own star set, with one named star labelled.
        Assert.Contains("particles Stars 4 ", screens[7]);
        Assert.Contains("label \"Kornephoros\"", screens[7]);
        Assert.Contains("particles Stars 3 ", screens[8]);
        Assert.Contains("label \"Eltanin\"", screens[8]);
        // The Orion Info text is located by splitting on the echoed dump command.
        Assert.Contains("the constellation Orion", output.Split("> screen Info Text")[1]);
    }

    [Fact]
    public void AViewsInfoTextIsEditedSavedAndShownAgainOnTheNextStart()
    {
        using var player = new Player();
        string open = "click Views Tool\nclick Open Clusters\nclick Old Open Clusters Info\nframes 2\nscreen Info Text";
        string first = player.Run(string.Join("\n", Start, open,
            "click Edit Button", "type Info Editor Clusters older than two billion years", "click Edit Button", "frames 2", "key Escape",
            "click Views Tool", "click Messier", "click Messier Galaxies Info", "frames 2", "screen Info Text"));
        // texts[1] precedes the edit and texts[2] belongs to an unedited view, so both still show
        // the placeholder.
        string[] texts = first.Split("> screen Info Text");
        Assert.Contains("No informational text has been set for this view.", texts[1]);
        Assert.Contains("No informational text has been set for this view.", texts[2]);
        string info = Path.Combine(player.Home, ".local/share/OurGalaxy/Info/Builtin");
        // The edited view is saved as panel and view names with spaces dropped. A view that is
        // only opened creates no folder.
        Assert.True(File.Exists(Path.Combine(info, "OpenClusters/OldOpenClusters.ourgalaxy")));
        Assert.False(Directory.Exists(Path.Combine(info, "Messier")));

        // A second run with the same home shows the saved text.
        string second = player.Run(Start + "\n" + open);
        Assert.Contains("Info Text \"Clusters older than two billion years\"", second);
    }
}
