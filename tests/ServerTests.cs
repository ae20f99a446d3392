/*
 * Runs the program against a local HTTPS server process whose folder the tests fill, and checks
 * the announcement, the settings upload, and views loaded from a link or a file. xUnit builds a
 * new instance for each test, so each test gets its own server and folder, and Dispose removes
 * them. Run appends --server with this server's host, which keeps Player from adding its default
 * loopback address.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Xunit;

/// <summary>The announcement, the settings upload and shared views, against the web server stand-in on loopback.</summary>
public sealed class ServerTests : IDisposable
{
    private readonly Server _server = new Server();

    public void Dispose() => _server.Dispose();

    private string Run(Player player, string commands, params string[] args) =>
        player.Run(commands, args.Concat(new[] { "--server", _server.Host }).ToArray());

    /// <summary>
    /// Writes the announcement JSON that the server hands out; the anonymous type's property names
    /// become the keys. The action URL ends with the title so each announcement's link is distinct.
    /// </summary>
    private void Announce(string title) => File.WriteAllText(Path.Combine(_server.Folder, "OurGalaxyAnnouncement.txt"),
        JsonConvert.SerializeObject(new { title, message = "Hello", okTitle = "Fine", actionTitle = "Read", actionURL = "https://example.org/" + title }));

    [Fact]
    public void AnAnnouncementIsShownOncePerNewTextAndItsActionOpensItsURL()
    {
        using var player = new Player();
        Announce("First");
        // The first run shows the announcement, and its action opens the URL and closes the panel,
        // so the bare dump afterwards has none.
        string first = Run(player, "wait 2.5\nscreen Announcement Panel\nclick Action Button\nframes 2\nscreen");
        Assert.Contains("Announcement Title \"First\"", first);
        Assert.Contains("Text \"Fine\"", first);
        Assert.Contains("OpenURL: https://example.org/First", first);
        Assert.DoesNotContain("Announcement Panel", Player.Screens(first).Single());

        // A later run in the same home with unchanged text shows nothing, while a new title shows
        // again.
        Assert.DoesNotContain("Announcement Panel", Run(player, "wait 2.5\nscreen"));

        Announce("Second");
        string third = Run(player, "wait 2.5\nscreen Announcement Panel\nclick OK Button\nframes 2\nscreen");
        Assert.Contains("Announcement Title \"Second\"", third);
        Assert.DoesNotContain("Announcement Panel", Player.Screens(third).Single());
    }

    [Fact]
    public void OpeningHelpUploadsTheCurrentSettings()
    {
        using var player = new Player();
        string output = Run(player, "wait 2.5\nkey Escape\nclick Help Tool\nwait 1");
        // One run that opens Help and then quits leaves exactly two .ourgalaxy files, each parsing
        // as SettingsValues.
        string[] uploads = Directory.GetFiles(_server.Folder, "*.ourgalaxy");
        Assert.Equal(2, uploads.Length);
        Assert.Contains("Presumably Uploaded", output);
        Assert.All(uploads, u => Assert.NotNull(JsonConvert.DeserializeObject<SettingsValues>(File.ReadAllText(u))));
        // The last upload holds the view as the defaults file, written at the quit, holds it
        string defaults = File.ReadAllText(Path.Combine(player.Home, ".local/share/OurGalaxy/!Defaults.ourgalaxy"));
        Assert.Equal(defaults, File.ReadAllText(uploads.OrderBy(File.GetLastWriteTimeUtc).Last()));
        Assert.Equal(35, JsonConvert.DeserializeObject<SettingsValues>(defaults).savedDSOs.Count);
    }

    /// <summary>
    /// Builds settings with the given camera X and one saved object that is also selected. Common
    /// names are off, so the label reads e.g. "M 31".
    /// </summary>
    private static string View(string name, float cameraX)
    {
        Database.ReadData();
        DSO dso = Database.DeepSkyObjects.First(d => d.NameComps.Contains(name));
        var values = new SettingsValues { cameraX = cameraX, cameraY = -50000, cameraZ = -100, selectedDSO = dso.Names, preferCommonNames = false };
        values.savedDSOs.Add(new SavedDSO(dso.Type, dso.Names, dso.Constellation, false));
        return JsonConvert.SerializeObject(values);
    }

    [Fact]
    public void ALinkToAStoredViewAndAViewFileOpenedWithTheProgramAreApplied()
    {
        File.WriteAllText(Path.Combine(_server.Folder, "Shared.ourgalaxy"), View("M 31", 1000));
        string file = Path.Combine(_server.Folder, "Local View.ourgalaxy");
        File.WriteAllText(file, View("M 42", 2000));
        // The link names the server host and a path under OurGalaxySettings. The file URL escapes
        // the path but restores its slashes, so the space in "Local View" becomes %20.
        string link = "ourgalaxy://" + _server.Host + "/OurGalaxySettings/Shared.ourgalaxy";
        using var player = new Player();
        var screens = Player.Screens(Run(player, string.Join("\n", "wait 2", "key Escape",
            "open " + link, "wait 1", "screen", "open file://" + Uri.EscapeDataString(file).Replace("%2F", "/"), "frames 2", "screen")));
        // The link's view puts the camera at X 1000 and shows only M 31, selected. The file then
        // replaces it with X 2000 and M 42.
        Assert.Contains("camera at (1000, -50000, -100)", screens[0]);
        Assert.Contains("particles Galaxies 1 ", screens[0]);
        Assert.Contains("particles Globular Clusters 0 ", screens[0]);
        Assert.Contains("label \"M 31\" #00FF00", screens[0]);
        Assert.Contains("camera at (2000, -50000, -100)", screens[1]);
        Assert.Contains("label \"M 42\" #00FF00", screens[1]);
        Assert.Contains("particles Galaxies 0 ", screens[1]);

        using var coldStart = new Player();
        // Passed as a start argument, the link is also applied on a cold start.
        Assert.Contains("label \"M 31\" #00FF00", Run(coldStart, "wait 2.5\nscreen", link));
    }
}
