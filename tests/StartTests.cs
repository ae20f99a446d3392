/*
 * Checks what a run shows at start and what it leaves in its home for the next run. A Player keeps
 * one home across its Run calls, so a second Run acts as the next start on the same machine. The
 * defaults file under .local/share/OurGalaxy carries the view between runs. Other tests drive
 * keyboard shortcuts and field focus, and the Android layout in which a field or the info editor
 * moves clear of the keyboard.
 */
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The start, the saved view, the shortcuts and the phone layout.</summary>
public class StartTests
{
    [Fact]
    public void StartShowsGlobularsWithM13SelectedAndTheQuickStartOnce()
    {
        Database.ReadData();
        // Objects of type 5 give the expected Globular Clusters particle count at start.
        int globulars = Database.DeepSkyObjects.Count(d => d.Type == 5);
        using var player = new Player();
        string first = Player.Screens(player.Run("wait 2.5\nscreen")).Single();
        Assert.Contains("camera at (0, -160000, -5)", first);
        Assert.Contains("particles Globular Clusters " + globulars + " ", first);
        Assert.Contains("label \"M 13\" #00FF00", first);
        Assert.Contains("label \"Sun\" #FFCC00", first);
        Assert.Contains("Help Text \"QUICK START", first);

        // A second run in the same home does not show the quick start again.
        string second = Player.Screens(player.Run("wait 2.5\nscreen")).Single();
        Assert.DoesNotContain("Help Panel", second);
    }

    [Fact]
    public void QuitAndLosingFocusSaveTheViewThatTheNextStartRestores()
    {
        using var player = new Player();
        // Picks the Leo Triplet view, shows the thin disk, then presses near the screen's middle
        // before the dump and the quit that saves the view.
        string saved = Player.Screens(player.Run(string.Join("\n",
            "wait 2.5", "key Escape", "click Views Tool", "click Galaxies", "click Leo Triplet Group", "frames 2",
            "click Menu Tool", "click Visibility", "click Thin Disk", "key Escape",
            "mouse 960 545 1", "wait 0.5", "screen"))).Single();
        string restored = Player.Screens(player.Run("wait 1\nscreen")).Single();
        string World(string screen) => screen.Substring(screen.IndexOf("== world"));
        Assert.Contains("object Thin Disk", restored);
        Assert.Contains("particles Galaxies 3 ", restored);
        Assert.Contains("label \"M 66\" #00FF00", restored);
        // The world section of the restored dump must match the saved one exactly.
        Assert.Equal(World(saved), World(restored));

        // Losing focus writes the view while the program runs
        File.Delete(Path.Combine(player.Home, ".local/share/OurGalaxy/!Defaults.ourgalaxy"));
        // Started directly so the file can be checked while the process still runs, before Stop.
        player.Start("--server", "127.0.0.1:1");
        player.Send("wait 1\nfocus off\nframes 2\nscreen");
        // Waiting for the dump ensures the frames after focus off have run.
        player.WaitFor("== world");
        Assert.True(File.Exists(Path.Combine(player.Home, ".local/share/OurGalaxy/!Defaults.ourgalaxy")));
        player.Stop();
    }

    [Fact]
    public void ShortcutsOpenThePanelsEscapeClosesThemAndTabMovesBetweenFields()
    {
        using var player = new Player();
        // Ctrl+Shift with F, I, S, M and H opens Search, Object Info, Views, Menu and Help, and
        // Escape closes each before the next. Named field dumps show focus moving forward with Tab
        // and back with Shift+Tab.
        string output = player.Run(string.Join("\n", "wait 2", "key Escape",
            "key LeftShift+LeftControl+F", "frames 2", "screen",
            "key Tab", "frames 2", "screen Name Field", "screen Mag Min",
            "key LeftShift+Tab", "frames 2", "screen Name Field", "key Escape",
            "key LeftShift+LeftControl+I", "screen", "key Escape",
            "key LeftShift+LeftControl+S", "screen", "key Escape",
            "key LeftShift+LeftControl+M", "screen", "key Escape",
            "key LeftShift+LeftControl+H", "screen", "key Escape", "key I", "frames 2", "screen"));
        var screens = Player.Screens(output);
        Assert.Contains("Name Field image #FFFFFF [field \"\", focused]", screens[0]);
        string afterTab = output.Split("> screen Name Field")[1];
        Assert.Contains("Name Field image #FFFFFF [field \"\"]", afterTab);
        Assert.Contains("Mag Min image #FFFFFF [field \"\", focused]", afterTab);
        Assert.Contains("Name Field image #FFFFFF [field \"\", focused]", output.Split("> screen Name Field")[2]);
        Assert.Contains("Object Info Panel", screens[1]);
        Assert.Contains("Views Panel", screens[2]);
        Assert.Contains("Menu Panel", screens[3]);
        Assert.Contains("Help Panel", screens[4]);
        Assert.DoesNotContain("Panel", screens[5].Split("== world")[0]);
    }

    [Fact]
    public void OnAPhoneAFocusedFieldComesAboveTheKeyboardAndTheInfoEditorMovesUp()
    {
        using var player = new Player();
        // Screens: 0 search panel; 1 after typing in Dec Min; 2 Views info; 3 editing; 4 after
        // selecting the editor and ending the edit; 5 after two more Edit clicks; 6 editing again.
        var screens = Player.Screens(player.Run(string.Join("\n", "wait 2", "key Escape",
            "click Search Tool", "frames 2", "screen", "type Dec Min 10", "wait 1", "screen", "key Escape",
            "click Views Tool", "click Messier", "click All Messier Objects Info", "screen", "click Edit Button", "wait 1", "screen",
            "click Info Editor", "wait 1", "click Edit Button", "screen", "click Edit Button", "click Edit Button", "wait 1", "screen",
            "click Edit Button", "wait 1", "screen"),
            "--platform", "Android"));
        // Blank Space appears only while the field is focused, and the Range Fields line moves.
        Assert.DoesNotContain("Blank Space", screens[0]);
        Assert.Contains("Blank Space", screens[1]);
        Assert.NotEqual(Line(screens[0], "Range Fields"), Line(screens[1], "Range Fields"));
        string panel = Line(screens[2], "Views Info Panel") + Line(screens[2], "Title");
        Assert.Contains("Views Info Panel image #1A1A33E6 at (0, 0)", screens[3]);
        // Selecting the editor again keeps the first saved layout; an edit ended before the move restores it and stays
        Assert.Equal(panel, Line(screens[4], "Views Info Panel") + Line(screens[4], "Title"));
        Assert.Equal(panel, Line(screens[5], "Views Info Panel") + Line(screens[5], "Title"));
        Assert.Contains("Views Info Panel image #1A1A33E6 at (0, 0)", screens[6]);
    }

    /// <summary>
    /// First throws when no line starts with the name, which fails the test.
    /// </summary>
    private static string Line(string screen, string name) => screen.Split('\n').First(l => l.TrimStart().StartsWith(name));
}
