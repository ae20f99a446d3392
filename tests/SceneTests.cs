/*
 * Checks picking, camera movement, touch zoom, night vision and the sky view by sending input and
 * comparing screen dumps. Start here ends with a bare screen, so screens[0] is the state just
 * after startup and later indices count from 1. Pointer commands take screen coordinates. The
 * first test reads label positions from a live dump before aiming clicks at them. The camera test
 * compares the camera line and the Dist and FOV numbers between dumps.
 */
using System.Linq;
using Xunit;

/// <summary>Picking, navigating, night vision and the sky view.</summary>
public class SceneTests
{
    private const string Start = "wait 2.5\nkey Escape\nscreen";

    [Fact]
    public void AClickSelectsALongPressTogglesTheLabelAndAClickOutsideClosesAPanel()
    {
        using var player = new Player();
        // The process is started and fed by hand rather than through Run, so the first dump can be
        // read while the process still runs.
        player.Start("--server", "127.0.0.1:1");
        player.Send(Start);
        // Blocks until the first dump's world section appears, failing after about a minute (600
        // polls of 100 ms).
        player.WaitFor("== world");
        string first = Player.Screens(player.Output).Single();
        // Positions come back as "X Y" and are pasted into mouse commands. The form with a
        // trailing 1 is the long press named in the test.
        string m13 = Player.LabelPoint(first, "M 13");
        string sun = Player.LabelPoint(first, "Sun");
        player.Send(string.Join("\n", "mouse 1300 540", "wait 0.6", "screen",
            "mouse " + m13, "wait 0.6", "screen",
            "mouse " + m13 + " 1", "wait 0.3", "screen",
            "mouse " + sun, "wait 0.6", "screen",
            "click Search Tool", "frames 2", "drag 100 300 400 300", "wait 0.6", "screen", "mouse 1500 800", "wait 0.6", "screen"));
        // Screens: 1 is a click on empty sky that selects the galaxy; 2 is a click on M 13; 3 is
        // the long press; 4 is a click on the Sun; 5 is a drag over the search panel; 6 is a click
        // outside the panel.
        var screens = Player.Screens(player.Stop());
        Assert.DoesNotContain("label \"M 13\" #00FF00", screens[1]);
        Assert.Contains("Quick Info Label \"Milky Way Galaxy\"", screens[1]);
        Assert.Contains("label \"M 13\" #00FF00", screens[2]);
        Assert.Contains("Quick Info Label \"M 13: Globular Cluster in Hercules", screens[2]);
        Assert.DoesNotContain("label \"M 13\"", screens[3]);
        Assert.Contains("label \"Sun\" #00FF00", screens[4]);
        Assert.Contains("Quick Info Label \"Sun: ", screens[4]);
        // A drag on the panel's body leaves the camera alone
        Assert.Contains("Search Panel", screens[5]);
        Assert.Equal(screens[4].Split("== world")[1], screens[5].Split("== world")[1]);
        Assert.DoesNotContain("Search Panel", screens[6]);
    }

    [Fact]
    public void DragScrollZoomPanDoubleClickResetAndCenterMoveTheCameraAndTheLabelsFollow()
    {
        using var player = new Player();
        // Screens: 1 drag; 2 one scroll step; 3 Zoom In held for one second; 4 Ctrl+Down for one
        // second; 5 and 6 two arrow presses and a pause; 7 and 8 a double click and a pause; 9
        // reset; 10 Ctrl+Alt+S.
        var screens = Player.Screens(player.Run(string.Join("\n", Start,
            "drag 900 500 1100 500", "wait 1", "screen",
            "scroll 1", "screen",
            "hold Zoom In 1", "screen",
            "key LeftControl+DownArrow 1", "screen",
            "key RightArrow", "wait 0.5", "key RightArrow", "screen", "wait 0.3", "screen",
            "dblclick 960 100", "wait 0.3", "mouse 960 100", "frames 2", "screen", "wait 0.3", "screen",
            "key LeftControl+LeftAlt+R", "wait 1.3", "screen",
            "key LeftControl+LeftAlt+S", "wait 1", "screen")));
        string Camera(int i) => screens[i].Split('\n').First(l => l.StartsWith("camera"));
        float Dist(int i) => Player.Number(screens[i], "Dist = ");
        Assert.NotEqual(Camera(0), Camera(1));
        // One scroll step scales the distance by 0.95, compared in whole units; for example,
        // 100,000 becomes 95,000.
        Assert.Equal(Dist(1) * 0.95f, Dist(2), 0);
        Assert.True(Dist(3) < Dist(2) / 1.5f);
        Assert.True(Dist(4) > Dist(3) * 1.5f);
        Assert.NotEqual(Camera(4), Camera(5));
        Assert.Equal(Camera(5), Camera(6));
        Assert.NotEqual(Camera(6), Camera(7));
        Assert.Equal(Camera(7), Camera(8));
        // Reset returns the camera to this fixed point, whatever moves came before.
        Assert.StartsWith("camera at (0, 0, -160000)", Camera(9));
        Assert.Contains("target at (-26500, 0, -55.8)", screens[10]);
        // The FOV label scales in step with distance: the Dist ratio and the FOV ratio agree to
        // three decimals.
        Assert.Equal(Dist(2) / Dist(1), Player.Number(screens[2], "FOV = ") / Player.Number(screens[1], "FOV = "), 3);
        // The FOV label gives the width across the view at the target: 2 tan(half angle) times the distance
        double halfAngle = Player.Number(Camera(1), " fov ") * 1920 / 1080 / 2 * System.Math.PI / 180;
        // The fov on the camera line is multiplied by 1920/1080 and halved, then converted to
        // radians. For example, 60 gives about 53.3 degrees. A 1% band absorbs rounding in the
        // printed numbers.
        Assert.InRange(Player.Number(screens[1], "FOV = ") / (2 * System.Math.Tan(halfAngle) * Dist(1)), 0.99, 1.01);
    }

    [Fact]
    public void APinchZoomsOnATouchPlatform()
    {
        using var player = new Player();
        // The Android platform routes the pinch through touch input. The distance must drop below
        // 70% of its start value.
        var screens = Player.Screens(player.Run(Start + "\npinch 860 540 1060 540 3\nwait 0.5\nscreen", "--platform", "Android"));
        Assert.True(Player.Number(screens[1], "Dist = ") < Player.Number(screens[0], "Dist = ") * 0.7f);
    }

    [Fact]
    public void NightVisionTurnsTheScreenAndLabelsRedAndBack()
    {
        using var player = new Player();
        // Night vision is turned on after arm labels and the thin disk are shown. Constellation
        // labels and FPS are then enabled while it is active. screens[2] follows Ctrl+Shift+N,
        // which turns it off.
        var screens = Player.Screens(player.Run(string.Join("\n", Start,
            "click Menu Tool", "click Labels", "click Label Spiral Arms", "click Back Button", "click Visibility", "click Thin Disk", "key Escape",
            "click Night Vision Tool", "click Menu Tool", "click Labels", "click Constellation Labels in Galaxy View",
            "click Back Button", "click Visibility", "click Show FPS", "key Escape", "frames 2", "screen",
            "key LeftShift+LeftControl+N", "frames 2", "screen")));
        // Texts, labels, the disk tint and the FPS label all turn to red shades, and globulars
        // switch to the night texture.
        Assert.Contains("Text \"Search\" #B20000", screens[1]);
        Assert.Contains("label \"M 13\" #E60000", screens[1]);
        Assert.Contains("label \"Sun\" #BF0000", screens[1]);
        Assert.Contains("object Thin Disk at (0, 0, 0) #B200004C", screens[1]);
        Assert.Contains("particles Globular Clusters 35 gcTexture_Night", screens[1]);
        Assert.Contains("label \"Perseus Arm\" #", screens[1]);
        Assert.Contains("label \"Hercules\" #A10000", screens[1]);
        Assert.Matches("FPS Label \"[^\"]*\" #B20000", screens[1]);
        // The arm label is only required not to keep its day blue.
        Assert.DoesNotContain("label \"Perseus Arm\" #9999FF", screens[1]);
        Assert.Contains("Text \"Search\" #FFFF00", screens[2]);
        Assert.Contains("label \"M 13\" #00FF00", screens[2]);
        Assert.Contains("label \"Perseus Arm\" #9999FF", screens[2]);
        Assert.Contains("object Thin Disk at (0, 0, 0) #8080FF4C", screens[2]);
        // The newline right after gcTexture rules out gcTexture_Night, which shows that the day
        // texture is back.
        Assert.Contains("particles Globular Clusters 35 gcTexture\n", screens[2]);
    }

    [Fact]
    public void TheSkyViewShowsTheObjectsWhereTheyStandInTheSkyAndZooms()
    {
        // M 13's RA and Dec are read here to predict where its sky view marker appears.
        Database.ReadData();
        DSO m13 = Database.DeepSkyObjects.First(d => d.NameComps.Contains("M 13"));
        using var player = new Player();
        // Screens: 1 is the sky view; 2 follows a drag and a second of Zoom In; 3 follows turning
        // sky view constellation labels off; 4 follows Ctrl+Shift+V.
        string output = player.Run(string.Join("\n", Start, "screen Toolbar",
            "click Sky Tool", "frames 2", "screen",
            "drag 900 500 1100 500", "hold Zoom In 1", "screen",
            "click Menu Tool", "click Labels", "click Constellation Labels in Sky View", "key Escape", "frames 2", "screen",
            "key LeftShift+LeftControl+V", "frames 2", "screen"));
        var screens = Player.Screens(output);
        // At the start the Galaxy button shows the active view; the sky view takes the pointer
        Assert.Contains("Galaxy Tool image #CFCF63", output.Split("> screen Toolbar")[1].Split("> click")[0]);
        string Camera(int i) => screens[i].Split('\n').First(l => l.StartsWith("camera"));
        // Input in the sky view leaves the galaxy camera unchanged while M 13's marker moves.
        Assert.Equal(Camera(1), Camera(2));
        // The content spans the screen above the toolbar; RA runs right to left, Dec bottom to top
        float x = 960 + (float) (0.5 - m13.RA / 24) * 1920, y = 60 + 510 + (float) (m13.Dec / 180) * 1020;
        // Worked: RA 0 gives x = 960 + 0.5 × 1920 = 1920, the right edge. Dec 0 gives y = 570, the
        // middle of the 1020-pixel band starting 60 up, and Dec +90 gives 1080. Positions print
        // with at most two decimals.
        Assert.Contains($"M 13 image #00FF00 at ({x:0.##}, {y:0.##})", screens[1]);
        Assert.Contains("M 2 image #BFBF00", screens[1]);
        Assert.Contains("M 13 Label \"M 13\" #00FF00", screens[1]);
        Assert.Contains("Hercules Label \"Hercules\"", screens[1]);
        Assert.DoesNotContain($"M 13 image #00FF00 at ({x:0.##}, {y:0.##})", screens[2]);
        Assert.Contains("M 13 image #00FF00", screens[3]);
        Assert.DoesNotContain("Hercules Label", screens[3]);
        Assert.DoesNotContain("Sky View Panel", screens[4]);
    }
}
