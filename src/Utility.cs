using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Utility
{
    /// <summary>
    /// Property IDs are looked up once, which avoids hashing the name strings on every colour
    /// change.
    /// </summary>
    private static readonly int ColorID =
        Shader.PropertyToID("_Color");
    private static readonly int EmissionColorID =
        Shader.PropertyToID("_EmissionColor");

    public static Boolean NightVision
    {
        // Any stored value above zero counts as on; the default 0 means off.
        get { return PlayerPrefs.GetInt("NightVision", 0) > 0; }
        set { PlayerPrefs.SetInt("NightVision", value ? 1 : 0); }
    }
    public static Int32 AskForReviewCount
    {
        get { return PlayerPrefs.GetInt("AskForReviewCount", 0); }
        set { PlayerPrefs.SetInt("AskForReviewCount", value); }
    }
    public static Boolean QuickStartShown
    {
        get { return PlayerPrefs.GetInt("QuickStartShown", 0) > 0; }
        set { PlayerPrefs.SetInt("QuickStartShown", value ? 1 : 0); }
    }
    // The host of the web server that serves announcements and takes settings uploads
    public static String ServerHost
    {
        get { return PlayerPrefs.GetString("ServerHost", "www.stargazer-apps.example"); }
        set { PlayerPrefs.SetString("ServerHost", value); }
    }
    
    // http://en.wikipedia.org/wiki/Angular_size
    // NOTE: Unity FoV is measured vertically
    public static float AngularSizeOnScreen(float diam, float dist, Camera cam)
    {
        // Unity's fieldOfView is vertical, so the angle is scaled by Screen.height. For example,
        // diam 1 at dist 100 is about 0.573 degrees, which on a 1000-pixel screen with a 60 degree
        // FoV is about 9.5 pixels.
        return diam / dist * Mathf.Rad2Deg * Screen.height / cam.fieldOfView;
    }

    /// <summary>
    /// Returns 20 only for the listed iPhone landscape resolutions, and 0 for every other size or
    /// platform.
    /// </summary>
    public static float BottomSafeArea()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (Screen.width == 2778 && Screen.height == 1284) // iPhone 12 Pro Max and 13 Pro Max
            {
                return 20;
            }

            if (Screen.width == 2532 && Screen.height == 1170) // iPhone 12 Pro and 13 Pro
            {
                return 20;
            }

            if (Screen.width == 2436 && Screen.height == 1125) // iPhone X, XS and 11 Pro
            {
                return 20;
            }
        }

        return 0;
    }
    
    private static void ColorizeComponent(Component comp)
    {
        // Adjust colors for night vision
        if (comp is Image img)
        {
            img.color = NightVisionColor(img.color);
        } else if (comp is Outline outline)
        {
            outline.effectColor = NightVisionColor(outline.effectColor);
        } else if (comp is Text text)
        {
            text.color = NightVisionColor(text.color);
        } else if (comp is TMP_Text tmp)
        {
            tmp.color = NightVisionColor(tmp.color);
        } else if (comp is StaticWireframeRenderer wr)
        {
            // The wire material is cloned before tinting, so this object alone turns red and the
            // shared asset stays unchanged.
            Material mat = UnityEngine.Object.Instantiate(wr.wireMaterial);
            wr.wireMaterial = mat;
            if (mat.HasProperty("_Color"))
            {
                Color matColor = mat.GetColor(ColorID);
                mat.SetColor(ColorID, NightVisionColor(matColor));
            }
        } else if (comp is Renderer renderer)
        {
            // Grab a copy of the material
            foreach (Material mat in renderer.materials) {
                if (mat.HasProperty("_Color"))
                {
                    var matColor = mat.GetColor(ColorID);
                    mat.SetColor(ColorID, NightVisionColor(matColor));
                }

                if (mat.HasProperty("_EmissionColor"))
                {
                    var matColor = mat.GetColor(EmissionColorID);
                    mat.SetColor(EmissionColorID, NightVisionColor(matColor));
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when obj is null or night vision is off. Each call tints the colours once more,
    /// so calling it twice on the same object darkens them again.
    /// </summary>
    public static void ColorizeForNightVision(GameObject obj)
    {
        if (obj != null && NightVision)
        {
            // Find all UI components
            foreach (var comp in obj.GetComponentsInChildren<Component>())
            {
                ColorizeComponent(comp);
            }
        }
    }
    
    /// <summary>
    /// theta is the azimuth in the x-y plane and phi is the polar angle from +z, both in radians.
    /// </summary>
    public static (float, float, float) ConvertToCartesian(float r, float theta, float phi)
    {
        double x1 = r * Math.Cos(theta) * Math.Sin(phi);
        double y1 = r * Math.Sin(theta) * Math.Sin(phi);
        double z1 = r * Math.Cos(phi);
        return ((float)x1, (float)y1, (float)z1);
    }
        
    public static (float, float, float) ConvertToSpherical(float x, float y, float z)
    {
        double x1 = x, y1 = y, z1 = z;
        double r = Math.Sqrt(x1 * x1 + y1 * y1 + z1 * z1);
        double theta = Math.Atan2(y1, x1);
        // At the origin r is 0, so z1/r is NaN and phi comes back as NaN.
        double phi = Math.Acos(z1 / r);
        return ((float)r, (float)theta, (float)phi);
    }

    public static Vector3 ConvertPosition(Vector3 fromPosition, GameObject fromObj, GameObject toObj)
    {
        Vector3 fromWorldPosition = fromObj.transform.TransformPoint(fromPosition);
        Vector3 toPosition = toObj.transform.InverseTransformPoint(fromWorldPosition);
        return toPosition;
    }

    public static double CurrentTimeInSeconds()
    {
        // DateTime ticks are 100 ns, so 10,000,000 ticks make one second. The value is local
        // wall-clock time and can jump when the clock changes.
        return DateTime.Now.Ticks / 10_000_000.0;
    }
        
    // Returns number of light years
    public static float DistanceBetweenInLY(GameObject node1, GameObject node2)
    {
        // Scaling factor for how many light years is one small step. 
        int scalingFactor = 1;

        float distanceBetween = Vector3.Distance(node1.transform.position, node2.transform.position);
        return distanceBetween / scalingFactor;
    }
    
    public static float DistanceBetweenInLY(Vector3 pos1, Vector3 pos2)
    {
        // Scaling factor for how many light years is one small step. 
        int scalingFactor = 1;

        float distanceBetween = Vector3.Distance(pos1, pos2);
        return distanceBetween / scalingFactor;
    }

    // Convert the DSO type to one of the deep sky type indexes. This is tightly related,
    // but not the same as the DB's dso type, because nebulae are split up by nebula type.
    public static int DSOIndex(DSO dso)
    {

        int idx = -1;
        // Types 0-2 map straight through, type 3 splits into 3/4/5 by nebula type, and type N
        // above 3 becomes N+2, so type 4 gives 6.
        if (dso.Type < 3) {
            // Stars are 0-2
            idx = dso.Type;
        } else if (dso.Type == 3) {
            // Nebulae are 3-5:
            if (dso.NebulaTypeStr == "E") {
                idx = 3;
            } else if (dso.NebulaTypeStr == "R") {
                idx = 4;
            } else {
                idx = 5;
            }

        } else {
            // Everything else is shifted up by 2
            idx = dso.Type + 2;
        }

        return idx;
    }
    
    public static Boolean IsMobile()
    {
        return Application.platform is RuntimePlatform.Android or RuntimePlatform.IPhonePlayer;
    }
    
    public static Boolean IsSmallScreen()
    {
        var widthInInches = Screen.width / Screen.dpi;
        var heightInInches = Screen.height / Screen.dpi;
        // Both sides must be under 6.2 inches, which leaves out the larger phones.
        return widthInInches < 6.2 && heightInInches < 6.2;  // Pro Max are 6.7
    }

    public static int GetKeyboardHeight(bool includeInput)
    {
        return 0;
    }

    // Modified version of ScrollRect.GetPositionToBringChildIntoView() that ignores the normalized
    // position of the underling Content Panel.
    public static Vector2 GetPositionToBringChildIntoViewOrig(this ScrollRect instance, RectTransform child)
    {
        // Forces a layout pass so the local positions read below are current.
        Canvas.ForceUpdateCanvases();
        Vector2 viewportLocalPosition = instance.viewport.localPosition;
        Vector2 childLocalPosition = child.localPosition;
        Vector2 result = new Vector2(
            0 - (viewportLocalPosition.x + childLocalPosition.x),
            0 - (viewportLocalPosition.y + childLocalPosition.y)
        );
        return result;
    }

    // returns true if old storage file was found
    public static bool HasOldSettings()
    {
        string path = Path.Combine(Application.persistentDataPath, "!Defaults.galaxy");
        if (File.Exists(path))
        {
            File.Delete(path);
            return true;
        } else
        {
            return false;
        }
    }

    public static void BringChildAboveKeyboard(this ScrollRect instance, RectTransform child)
    {
        Canvas.ForceUpdateCanvases();
        int height = GetKeyboardHeight(true);
        // Calculate how far up the field is, offset everything by it
        Vector3[] corners = new Vector3[4];
        child.GetWorldCorners(corners);
        // This offset lifts the child's bottom-left corner 20 pixels above the keyboard height.
        float offset = height - corners[0].y + 20;
        // Adjust the offset by the canvas scaling
        Vector2 pos = instance.content.anchoredPosition;
        // The pixel offset is divided by the canvas scale to turn it into anchored units.
        pos.y += offset / OurGalaxy.instance.ScreenScale;
        instance.content.anchoredPosition = pos;
    }

    public static float LinearFunction(float x, float x1, float y1, float x2, float y2) {
        // Linear interpolation clamped to the range between y1 and y2. For example, x=5 on
        // (0,0)-(10,100) gives 50 and x=20 gives 100. If x1 equals x2 the division is by zero.
        float y = (y2 - y1) / (x2 - x1) * (x - x1) + y1;
        float min = Math.Min(y1, y2);
        float max = Math.Max(y1, y2);
        if (y < min) y = min; else if (y > max) y = max;
        return y;
    }

    public static Color NightVisionColor(Color color)
    {
        if (NightVision)
        {
            var alpha = color.a;
            // Only the brightness is kept. Hue becomes red with full saturation, and the value is
            // scaled to 70% so the display stays dim.
            Color.RGBToHSV(color, out _, out _, out var v);
            color = Color.HSVToRGB(0, 1, v*0.7f);
            color.a = alpha;
        }

        return color;
    }
    
    // Returns a float where 1 is the baseline.
    public static float PixelScale()
    {
        // Gives 1.0 when the screen is 218 dpi.
        return Screen.dpi / OurGalaxy.BASE_DPI;
    }
    
    public static void SetButtonEnabled(Button btn, Boolean enabled)
    {
        // Yellow text whose alpha drops to a quarter when the button is disabled.
        Color disabledColor = new Color(1, 1, 0, 0.25f);
        Color enabledColor = new Color(1, 1, 0, 1);
        btn.interactable = enabled;
        btn.GetComponentInChildren<Text>().color = enabled ? enabledColor : disabledColor;
    }

    public static void SetTextAlpha(Text text, float alpha)
    {
        Color color = text.color;
        color.a = alpha;
        text.color = color;
    }

    public static (float, float, float) Xyz(double galLon, double galLat, double distance) {
        // Basic trig gives you Milky Way focus
        double r = distance * Math.Cos(Coords.ToRadians(galLat));
        // Galactic longitude and latitude are in degrees. At lon 0 and lat 0 the object lies on +x
        // at the given distance from the Sun before the shift below.
        double x = r * Math.Cos(Coords.ToRadians(galLon));
        double y = r * Math.Sin(Coords.ToRadians(galLon));
        double z = -distance * Math.Sin(Coords.ToRadians(galLat));
        // Then shift from Milky Way center to Milky Way location (in Unity coords)
        x += OurGalaxy.SUN_X;
        y += OurGalaxy.SUN_Y;
        z += OurGalaxy.SUN_Z;
        return ((float)x, (float)y, (float)z);
    }
    
    public static (float, float, float) Xyz(DSO dso) {
        return Xyz(dso.GalLon, dso.GalLat, dso.Distance);
    }
}
