// Builds, in code, the scene and the prefabs that a Unity project keeps as assets (scene and
// prefab files are not written): just the objects, components and field links that the scripts
// use, each button and cell wired to its handler. Object names are those the console's commands
// take (listed in the README). Art is blank.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Creates the OurGalaxy root object and fills its fields with everything the scripts use. That
/// includes a camera turned by an AimConstraint toward a separate aim object, the galaxy and Sun
/// objects, the particle systems, blank textures and a set of detached objects marked as prefabs
/// (panels, labels, shapes). Panels are built bottom-up, because each one is linked into the panel
/// that opens it. The object info panel comes first, then the search results panel that links to
/// it, then the search panel that links to that. A single views info panel is shared by all seven
/// views panels. Every UI element goes through UI, which anchors and pivots it at its parent's
/// bottom-left corner, so each x and y below is an offset from that corner in UI units. Buttons,
/// cells and fields are wired with AddPersistentListener by method name as a string, so each named
/// method has to exist on the target component.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Panel places every panel at (20, 75) with this size, so its top edge sits at 875.
    /// </summary>
    private const float PanelWidth = 500;
    private const float PanelHeight = 800;
    /// <summary>
    /// Cell stacks rows CellHeight + 5 = 45 units apart inside a 720-tall content area.
    /// </summary>
    private const float CellWidth = 460;
    private const float CellHeight = 40;
    /// <summary>
    /// Colour given to every button caption by Btn.
    /// </summary>
    private static readonly Color ButtonColor = new Color(1, 1, 0);
    private static readonly Color PanelColor = new Color(0.1f, 0.1f, 0.2f, 0.9f);

    /// <summary>Builds the scene; the loop sends Awake to its objects when it starts.</summary>
    public static OurGalaxy Build()
    {
        // The root is made first; every later part is reached through one of its fields.
        var ourGalaxy = new GameObject("OurGalaxy").AddComponent<OurGalaxy>();
        ourGalaxy.eventSystem = new GameObject("EventSystem", typeof(EventSystem)).GetComponent<EventSystem>();

        // A new GameObject sits at the origin, so the camera starts aimed at (0, 0, 0).
        var cameraAim = new GameObject("Camera Aim");
        var cameraObj = new GameObject("Main Camera", typeof(Camera), typeof(AimConstraint));
        cameraObj.transform.position = new Vector3(0, -16000, -5);
        ourGalaxy.cameraComp = cameraObj.GetComponent<Camera>();
        ourGalaxy.cameraComp.fieldOfView = OurGalaxy.DEFAULT_FOV;
        var aim = cameraObj.GetComponent<AimConstraint>();
        // The XY plane holds the spiral-arm labels, so -Z is used as the aim's up, perpendicular
        // to that plane.
        aim.worldUpVector = Vector3.back;
        // Weight 1 gives the aim object full control, so moving targetObj is what turns the
        // camera.
        aim.AddSource(new ConstraintSource { sourceTransform = cameraAim.transform, weight = 1 });
        ourGalaxy.targetObj = cameraAim;

        ourGalaxy.galaxyObj = new GameObject("Galaxy", typeof(MeshRenderer), typeof(BoxCollider));
        ourGalaxy.galaxyObj.GetComponent<Renderer>().sharedMaterial = new Material(new Color(1, 1, 1, 0.88f));
        // A flat box as wide as the galaxy image on both X and Y, and 1 unit deep.
        ourGalaxy.galaxyObj.GetComponent<BoxCollider>().size = new Vector3(OurGalaxy.GAL_IMAGE_WIDTH_IN_LIGHT_YEARS, OurGalaxy.GAL_IMAGE_WIDTH_IN_LIGHT_YEARS, 1);
        ourGalaxy.sunObj = new GameObject("Sun", typeof(MeshRenderer), typeof(SphereCollider));
        // Same point the constellation sectors wireframe is placed at further down.
        ourGalaxy.sunObj.transform.position = SunPosition;
        ourGalaxy.sunObj.GetComponent<Renderer>().sharedMaterial = new Material(new Color(1, 0.8f, 0));

        ourGalaxy.bulgeParticleSystem = Particles("Bulge Particles", new Color(1, 0.9f, 0.7f, 0.5f));
        ourGalaxy.thinDiskParticleSystem = Particles("Thin Disk Particles", new Color(0.8f, 0.8f, 1, 0.5f));
        ourGalaxy.dustParticleSystem = Particles("Dust Particles", new Color(0.3f, 0.2f, 0.1f, 0.6f));
        // The catalogue object systems get plain white materials, while the three diffuse
        // components above carry tinted, translucent ones.
        ourGalaxy.starParticleSystem = Particles("Stars", Color.white);
        ourGalaxy.obAssocParticleSystem = Particles("OB Associations", Color.white);
        ourGalaxy.ocParticleSystem = Particles("Open Clusters", Color.white);
        ourGalaxy.dnEParticleSystem = Particles("Emission Nebulae", Color.white);
        ourGalaxy.dnRParticleSystem = Particles("Reflection Nebulae", Color.white);
        ourGalaxy.dnERParticleSystem = Particles("Emission+Reflection Nebulae", Color.white);
        ourGalaxy.pnParticleSystem = Particles("Planetary Nebulae", Color.white);
        ourGalaxy.gcParticleSystem = Particles("Globular Clusters", Color.white);
        ourGalaxy.glxParticleSystem = Particles("Galaxies", Color.white);

        // Reflection: each public field whose declared type is exactly Texture gets a blank
        // Texture named after the field, so no texture field is left null. A field typed as a
        // Texture subclass does not match the == test.
        foreach (var field in typeof(OurGalaxy).GetFields().Where(f => f.FieldType == typeof(Texture)))
        {
            field.SetValue(ourGalaxy, new Texture { name = field.Name });
        }

        // Built before the panels that link to them: every views panel shares viewsInfo, and
        // objectInfo serves both as the info panel prefab and as the results panel's target.
        GameObject viewsInfo = ViewsInfoPanel();
        GameObject objectInfo = ObjectInfoPanel();
        // Nesting order matters: the results panel needs objectInfo, and the search panel needs
        // the results panel.
        ourGalaxy.searchPanelPrefab = SearchPanel(SearchResultsPanel(objectInfo));
        ourGalaxy.infoPanelPrefab = objectInfo;
        // Cell i of the chooser gets index i, and panelPrefabs keeps the same order, so the tuple
        // order here decides which panel each row maps to.
        ourGalaxy.viewsPanelPrefab = Chooser("Views Panel", "Views", new[]
        {
            ("Messier", ViewsMessier(viewsInfo)),
            ("Galaxies", ViewsGalaxies(viewsInfo)),
            ("Constellations", ViewsConstellations(viewsInfo)),
            ("Diffuse Nebulae", ViewsDiffuseNebulae(viewsInfo)),
            ("Globular Clusters", ViewsGlobularClusters(viewsInfo)),
            ("OB Associations", ViewsOBAssociations(viewsInfo)),
            ("Open Clusters", ViewsOpenClusters(viewsInfo))
        });
        ourGalaxy.menuPanelPrefab = Chooser("Menu Panel", "Menu", new[]
        {
            ("Visibility", VisibilityMenu()),
            ("Labels", LabelsMenu())
        });
        ourGalaxy.helpPanelPrefab = HelpPanel();
        ourGalaxy.canvasPrefab = CanvasPrefab();
        ourGalaxy.announcementPrefab = AnnouncementPanel();

        // Empty prefabs for labels placed at run time; only the font size differs (20 for objects,
        // 22 for constellations).
        ourGalaxy.dsoLabelPrefab = WorldLabel("DSO Label", null, Vector3.zero, "", 20).gameObject.MarkAsPrefab();
        ourGalaxy.constLabelPrefab = WorldLabel("Constellation Label", null, Vector3.zero, "", 22).gameObject.MarkAsPrefab();
        ourGalaxy.spiralArmLabelsPrefab = SpiralArmLabels();
        ourGalaxy.galacticAxesPrefab = GalacticAxes();
        // The sectors are centred on the Sun, while both halos are centred on the galactic origin.
        ourGalaxy.constellationSectorsPrefab = Wireframe("Constellation Sectors", new Color(0.4f, 0.4f, 0.6f), SunPosition);
        ourGalaxy.thinDiskPrefab = Solid("Thin Disk", new Color(0.5f, 0.5f, 1, 0.3f));
        ourGalaxy.thickDiskPrefab = Solid("Thick Disk", new Color(0.5f, 1, 0.5f, 0.2f));
        ourGalaxy.galacticBulgePrefab = Solid("Galactic Bulge", new Color(1, 0.8f, 0.5f, 0.3f));
        ourGalaxy.stellarHaloPrefab = Wireframe("Stellar Halo", new Color(0.6f, 0.6f, 0.2f), Vector3.zero);
        ourGalaxy.darkMatterHaloPrefab = Wireframe("Dark Matter Halo", new Color(0.4f, 0.2f, 0.6f), Vector3.zero);
        return ourGalaxy;
    }

    /// <summary>
    /// Rebuilt from the three OurGalaxy constants each time it is read.
    /// </summary>
    private static Vector3 SunPosition => new Vector3(OurGalaxy.SUN_X, OurGalaxy.SUN_Y, OurGalaxy.SUN_Z);

    // ---- the world

    private static ParticleSystem Particles(string name, Color color)
    {
        // Both components are added by type; only the renderer is set up here.
        var go = new GameObject(name, typeof(ParticleSystem), typeof(ParticleSystemRenderer));
        var renderer = go.GetComponent<ParticleSystemRenderer>();
        renderer.sharedMaterial = new Material(color);
        // Keeps particles from shrinking below this fraction of the view.
        renderer.minParticleSize = 0.002f;
        return go.GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// Makes 3D TextMeshPro text (not canvas UI) with a 20 by 5 rect.
    /// </summary>
    private static TMP_Text WorldLabel(string name, Transform parent, Vector3 position, string text, float fontSize)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(TextMeshPro));
        var rt = (RectTransform) go.transform;
        rt.sizeDelta = new Vector2(20, 5);
        // Parenting happens before the position is set, and position is in world space, so the
        // label ends at the given world point whatever the parent is.
        rt.SetParent(parent, false);
        rt.position = position;
        var label = go.GetComponent<TMP_Text>();
        label.text = text;
        label.fontSize = fontSize;
        return label;
    }

    private static GameObject SpiralArmLabels()
    {
        var root = new GameObject("Spiral Arm Labels");
        // Every arm label lies in the galactic plane (z = 0) at font size 60.
        WorldLabel("Perseus Arm", root.transform, new Vector3(-33000, 12000, 0), "Perseus Arm", 60);
        WorldLabel("Orion Spur", root.transform, new Vector3(-26000, 4000, 0), "Orion Spur", 60);
        WorldLabel("Sagittarius Arm", root.transform, new Vector3(-20000, -5000, 0), "Sagittarius Arm", 60);
        WorldLabel("Scutum-Centaurus Arm", root.transform, new Vector3(-13000, -9000, 0), "Scutum-Centaurus Arm", 60);
        WorldLabel("Norma Arm", root.transform, new Vector3(-8000, 6000, 0), "Norma Arm", 60);
        // Runs after all five labels exist, so each one gets the same tint.
        foreach (TMP_Text label in root.GetComponentsInChildren<TMP_Text>())
        {
            label.color = new Color(0.6f, 0.6f, 1);
        }
        return root.MarkAsPrefab();
    }

    private static GameObject GalacticAxes()
    {
        var root = new GameObject("Galactic Axes");
        // Three children, one material each (red X, green Y, blue Z), all left at the root's
        // origin.
        foreach (var (axis, color) in new[] { ("X Axis", Color.red), ("Y Axis", Color.green), ("Z Axis", new Color(0, 0, 1)) })
        {
            var go = new GameObject(axis, typeof(MeshRenderer));
            go.GetComponent<Renderer>().sharedMaterial = new Material(color);
            go.transform.SetParent(root.transform, false);
        }
        return root.MarkAsPrefab();
    }

    /// <summary>
    /// A single mesh object with one coloured material, returned as a prefab.
    /// </summary>
    private static GameObject Solid(string name, Color color)
    {
        var go = new GameObject(name, typeof(MeshRenderer));
        go.GetComponent<Renderer>().sharedMaterial = new Material(color);
        return go.MarkAsPrefab();
    }

    private static GameObject Wireframe(string name, Color color, Vector3 position)
    {
        // The wire colour goes on the StaticWireframeRenderer's wireMaterial, not on a
        // MeshRenderer.
        var go = new GameObject(name, typeof(StaticWireframeRenderer));
        go.GetComponent<StaticWireframeRenderer>().wireMaterial = new Material(color);
        go.transform.position = position;
        return go.MarkAsPrefab();
    }

    // ---- UI building blocks

    /// <summary>A UI object placed by its bottom-left corner in its parent.</summary>
    private static GameObject UI(string name, Transform parent, float x, float y, float w, float h, params Type[] components)
    {
        // RectTransform is always the first component, followed by any extras the caller passes.
        var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
        var rt = (RectTransform) go.transform;
        // Pivot and both anchors at zero make anchoredPosition the offset of the bottom-left
        // corner from the parent's bottom-left corner. For example, x = 20, y = 75 puts a panel 20
        // right and 75 up.
        rt.pivot = Vector2.zero;
        rt.anchorMin = rt.anchorMax = Vector2.zero;
        rt.sizeDelta = new Vector2(w, h);
        // Parenting without keeping the world position, and before anchoredPosition is set, so the
        // offset is measured inside the new parent.
        rt.SetParent(parent, false);
        rt.anchoredPosition = new Vector2(x, y);
        return go;
    }

    private static Text Label(string name, Transform parent, float x, float y, float w, float h, string text)
    {
        // The text fills the whole w by h rect.
        var label = UI(name, parent, x, y, w, h, typeof(Text)).GetComponent<Text>();
        label.text = text;
        return label;
    }

    private static Button Btn(string name, Transform parent, float x, float y, float w, float h, string caption)
    {
        var go = UI(name, parent, x, y, w, h, typeof(Image), typeof(Button));
        go.GetComponent<Image>().color = new Color(0.2f, 0.2f, 0.3f);
        // The caption child is named "Text"; ViewsInfoPanel and AnnouncementPanel look it up by
        // that name.
        Label("Text", go.transform, 0, 0, w, h, caption).color = ButtonColor;
        return go.GetComponent<Button>();
    }

    private static Button Btn(string name, Transform parent, float x, float y, float w, float h, string caption, Component target, string method)
    {
        Button button = Btn(name, parent, x, y, w, h, caption);
        // Stored as a persistent listener that calls the method named method on target when
        // clicked.
        button.onClick.AddPersistentListener(target, method);
        return button;
    }

    private static InputField Field(string name, Transform parent, float x, float y, float w)
    {
        // Fixed height 30.
        var go = UI(name, parent, x, y, w, 30, typeof(Image), typeof(InputField));
        // Every field gets this tag, the search name field and all fourteen range fields alike.
        go.tag = "SearchInputField";
        return go.GetComponent<InputField>();
    }

    /// <summary>A table cell: a button that hands itself to the panel through its CellScript.</summary>
    private static T Cell<T>(string name, Transform parent, int row, GameObject panel, int index) where T : CellScript
    {
        // Row 0 sits at y = 680, so its top edge meets the top of the 720-tall content area. Each
        // further row is 45 lower: row 8 is at 320.
        var go = UI(name, parent, 0, 680 - row * (CellHeight + 5), CellWidth, CellHeight, typeof(Image), typeof(Button), typeof(T));
        go.GetComponent<Image>().color = new Color(0.15f, 0.15f, 0.25f);
        var cell = go.GetComponent<T>();
        cell.index = index;
        // Each cell carries its index and a link to the panel object, and a click calls the cell's
        // own OnClick.
        cell.clickedDelegate = panel;
        go.GetComponent<Button>().onClick.AddPersistentListener(cell, "OnClick");
        if (cell is CheckedCellScript checkedCell)
        {
            // Checked cells get a 30 by 30 check image at the left and their caption moved to x =
            // 40.
            checkedCell.checkMark = UI("Check", go.transform, 5, 5, 30, 30, typeof(Image));
            Label("Text", go.transform, 40, 0, 300, CellHeight, name);
        }
        else if (!(cell is SliderCellScript))
        {
            // Slider cells get no caption here; LabelsMenu adds a narrower one beside the slider.
            Label("Text", go.transform, 10, 0, 330, CellHeight, name);
        }
        return cell;
    }

    /// <summary>A panel with a title, a back button when it is pushed over another, and a content area.</summary>
    private static T Panel<T>(string name, string title, bool back) where T : PanelScript
    {
        // The panel has no parent, and is sized and placed by the constants above.
        var go = UI(name, null, 20, 75, PanelWidth, PanelHeight, typeof(Image), typeof(T));
        go.GetComponent<Image>().color = PanelColor;
        var panel = go.GetComponent<T>();
        // Title and back button share the row at y = 750, above the content area, which ends at
        // 740.
        panel.titleObj = Label("Title", go.transform, 60, 750, 380, 40, title).gameObject;
        panel.backButton = Btn("Back Button", go.transform, 5, 750, 50, 40, "<", panel, "GoBackClicked").gameObject;
        // The back button always exists and is wired to GoBackClicked; back only decides whether
        // it starts active.
        panel.backButton.SetActive(back);
        // Content area from (20, 20), 460 by 720; the Content lookup below finds it by this name.
        UI("Content", go.transform, 20, 20, CellWidth, 720);
        return panel;
    }

    /// <summary>
    /// Looks the child up by name, so it depends on Panel naming the area "Content".
    /// </summary>
    private static Transform Content(Component panel) => panel.transform.Find("Content");

    // ---- panels

    private static GameObject Chooser(string name, string title, (string, GameObject)[] choices)
    {
        // Chooser panels start without a back button.
        var chooser = Panel<ChooserPanelScript>(name, title, false);
        chooser.panelPrefabs = choices.Select(c => c.Item2).ToList();
        for (int i = 0; i < choices.Length; i++)
        {
            Cell<CellScript>(choices[i].Item1, Content(chooser), i, chooser.gameObject, i);
        }
        return chooser.gameObject.MarkAsPrefab();
    }

    private static GameObject SearchPanel(GameObject resultsPrefab)
    {
        var search = Panel<SearchPanelScript>("Search Panel", "Search", false);
        // Added now but filled only once every input field exists.
        search.gameObject.AddComponent<TabbingScript>();
        GameObject panel = search.gameObject;
        Transform content = Content(search);
        search.searchResultsPanelPrefab = resultsPrefab;
        // The name field takes the top slot (690 to 720), so the type toggles start at row 1 (y =
        // 635).
        search.searchInputField = Field("Name Field", content, 0, 690, CellWidth);
        search.searchInputField.onEndEdit.AddPersistentListener(search, "SearchEndEdit");

        // The position of each type sets both its toggle's index and which checked…Script field
        // below it lands in.
        string[] types = { "Stars", "OB Associations", "Open Clusters", "Diffuse Nebulae", "Planetary Nebulae", "Globular Clusters", "Galaxies" };
        var toggles = new List<CheckedCellScript>();
        for (int i = 0; i < types.Length; i++)
        {
            CheckedCellScript toggle = Cell<CheckedCellScript>(types[i], content, i + 1, panel, i);
            toggle.gameObject.tag = "SearchToggle";
            toggles.Add(toggle);
        }
        // The assignments follow the order of types above; reordering that array changes which
        // toggle each field points at.
        search.checkedStarsScript = toggles[0];
        search.checkedOBAssocScript = toggles[1];
        search.checkedOCScript = toggles[2];
        search.checkedDNScript = toggles[3];
        search.checkedPNScript = toggles[4];
        search.checkedGCScript = toggles[5];
        search.checkedGlxScript = toggles[6];

        // The ranges sit in a scroll view that slides them above the on-screen keyboard
        var slideUp = UI("Ranges", content, 0, 0, CellWidth, 320, typeof(ScrollRect)).GetComponent<ScrollRect>();
        // The scroll content is the same 460 by 320 size as the view, ending just under the
        // dropdown at y = 330.
        slideUp.content = (RectTransform) UI("Range Fields", slideUp.transform, 0, 0, CellWidth, 320).transform;
        search.slideUpScrollRect = slideUp;
        // Both fields refer to this one ScrollRect.
        search.scrollRect = slideUp;
        // A hidden 300-unit block placed right under the range rows, inside the scrolling content.
        search.blankSpace = UI("Blank Space", slideUp.content, 0, -300, CellWidth, 300);
        search.blankSpace.SetActive(false);
        string[] ranges = { "Mag", "Dist", "Size", "RA", "Dec", "Age", "Metallicity" };
        var fields = new List<InputField>();
        for (int i = 0; i < ranges.Length; i++)
        {
            // Rows step down 40 from 280, so Mag sits at 280 and Metallicity at 40.
            float y = 280 - i * 40;
            Label(ranges[i] + " Label", slideUp.content, 0, y, 140, 30, ranges[i]);
            // Each range adds its min and then its max, so fields[2i] is the minimum and fields[2i
            // + 1] the maximum of ranges[i].
            fields.Add(Field(ranges[i] + " Min", slideUp.content, 150, y, 150));
            fields.Add(Field(ranges[i] + " Max", slideUp.content, 310, y, 150));
        }
        search.magRangeMin = fields[0];
        search.magRangeMax = fields[1];
        search.distRangeMin = fields[2];
        search.distRangeMax = fields[3];
        search.sizeRangeMin = fields[4];
        search.sizeRangeMax = fields[5];
        search.raRangeMin = fields[6];
        search.raRangeMax = fields[7];
        search.decRangeMin = fields[8];
        search.decRangeMax = fields[9];
        search.ageRangeMin = fields[10];
        search.ageRangeMax = fields[11];
        search.metallicityRangeMin = fields[12];
        search.metallicityRangeMax = fields[13];
        // Tab order is the name field first, then the min/max pairs in the order of ranges.
        panel.GetComponent<TabbingScript>().inputs = new List<InputField> { search.searchInputField }.Concat(fields).ToList();

        var dropdownObj = UI("Constellation Dropdown", content, 0, 330, CellWidth, 30, typeof(Image), typeof(TMP_Dropdown));
        dropdownObj.tag = "SearchDropdown";
        search.constellationDropdown = dropdownObj.GetComponent<TMP_Dropdown>();
        // "All" comes first, so option n (n ≥ 1) is ConstellationNames[n - 1].
        search.constellationDropdown.AddOptions(new List<string> { "All" }.Concat(ConstellationData.ConstellationNames).ToList());
        search.constellationTemplate = UI("Template", dropdownObj.transform, 0, -300, CellWidth, 300, typeof(Image));
        // The dropdown's template starts hidden.
        search.constellationTemplate.SetActive(false);

        Btn("Reset Button", panel.transform, 20, 740, 100, 30, "Reset", search, "ResetClicked");
        Btn("Search Button", panel.transform, 380, 740, 100, 30, "Search", search, "SearchClicked");
        return panel.MarkAsPrefab();
    }

    private static GameObject SearchResultsPanel(GameObject objectInfoPrefab)
    {
        // The title text starts empty and is reached through panelTitle.
        var results = Panel<SearchResultsPanelScript>("Search Results Panel", "", true);
        results.panelTitle = results.titleObj.GetComponent<Text>();
        // The results list fills y 60 to 720, leaving the bottom row of content for the three bulk
        // buttons.
        results.scrollViewContent = UI("Results", Content(results), 0, 60, CellWidth, 660);
        results.objectInfoPanelPrefab = objectInfoPrefab;

        // A detached row prefab, 60 tall, with an icon, a name line and a detail line; a click
        // calls the cell's own OnClick.
        var cell = UI("DSO Cell", null, 0, 0, CellWidth, 60, typeof(Image), typeof(Button), typeof(DSOCellScript)).GetComponent<DSOCellScript>();
        cell.GetComponent<Button>().onClick.AddPersistentListener(cell, "OnClick");
        cell.dsoImage = UI("Icon", cell.transform, 5, 10, 40, 40, typeof(Image)).GetComponent<Image>();
        cell.mainText = Label("Name", cell.transform, 50, 30, 400, 30, "");
        cell.detailText = Label("Detail", cell.transform, 50, 0, 400, 30, "");
        results.dsoTableCellPrefab = cell.gameObject.MarkAsPrefab();

        Btn("Add All", Content(results), 0, 10, 140, 40, "Add All", results, "AddAllClicked");
        Btn("Replace All", Content(results), 160, 10, 140, 40, "Replace All", results, "ReplaceAllClicked");
        Btn("Remove All", Content(results), 320, 10, 140, 40, "Remove All", results, "RemoveAllClicked");
        return results.gameObject.MarkAsPrefab();
    }

    private static GameObject ObjectInfoPanel()
    {
        var info = Panel<ObjectInfoScript>("Object Info Panel", "", true);
        // Built with a back button wired to GoBackClicked and then switched off, so it starts
        // hidden.
        info.backButton.SetActive(false);
        info.contentView = Content(info).gameObject;
        // The toolbar lies in the panel's bottom 20 units, below the content area, which starts at
        // y = 20.
        info.toolbar = UI("Info Toolbar", info.transform, 20, 0, CellWidth, 20);
        info.addButton = Btn("Add Button", info.toolbar.transform, 0, 0, 140, 20, "Add to View", info, "AddToView");
        info.centerButton = Btn("Center Button", info.toolbar.transform, 160, 0, 140, 20, "Center", info, "CenterInView");
        info.removeButton = Btn("Remove Button", info.toolbar.transform, 320, 0, 140, 20, "Remove", info, "RemoveFromView");
        info.descText = Label("Description", info.contentView.transform, 0, 0, CellWidth, 300, "").gameObject;
        info.searchWebButton = Btn("Search Web Button", info.contentView.transform, 0, 0, 220, 30, "Search the Web", info, "SearchWebClicked").gameObject;
        info.openInSkySafariButton = Btn("Stargazing App Button", info.contentView.transform, 240, 0, 220, 30, "Open in Stargazing App", info, "OpenInSkySafari").gameObject;

        // The info row prefab holds no script; its two labels can only be reached by their child
        // names.
        GameObject infoCell = UI("Info Cell", null, 0, 0, CellWidth, 30);
        Label("Title Text", infoCell.transform, 0, 0, 200, 30, "");
        Label("Value Text", infoCell.transform, 210, 0, 250, 30, "");
        info.infoCellPrefab = infoCell.MarkAsPrefab();
        return info.gameObject.MarkAsPrefab();
    }

    private static GameObject ViewsInfoPanel()
    {
        var viewsInfo = Panel<ViewsInfoScript>("Views Info Panel", "", true);
        // The read-only text and the editor share the same 460 by 670 rect; the editor starts
        // hidden.
        viewsInfo.scrollview = UI("Info Scroll", Content(viewsInfo), 0, 50, CellWidth, 670);
        viewsInfo.textField = Label("Info Text", viewsInfo.scrollview.transform, 0, 0, CellWidth, 670, "");
        var editor = UI("Info Editor", Content(viewsInfo), 0, 50, CellWidth, 670, typeof(Image), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        // Selecting the editor calls InputFieldSelected on the panel script.
        editor.onSelect.AddPersistentListener(viewsInfo, "InputFieldSelected");
        editor.gameObject.SetActive(false);
        viewsInfo.inputField = editor;
        viewsInfo.editBtn = Btn("Edit Button", Content(viewsInfo), 340, 0, 120, 40, "Edit", viewsInfo, "EditClicked");
        // Found by the "Text" child name that Btn creates.
        viewsInfo.editBtnText = viewsInfo.editBtn.transform.Find("Text").GetComponent<Text>();
        return viewsInfo.gameObject.MarkAsPrefab();
    }

    /// <summary>A views panel: a cell for each view, with an Info button beside it.</summary>
    private static T Views<T>(string name, string title, GameObject viewsInfo, (string cell, string info)[] views) where T : ViewsScript
    {
        // Built with a back button.
        var panel = Panel<T>(name, title, true);
        panel.viewsInfoPanelPrefab = viewsInfo;
        for (int i = 0; i < views.Length; i++)
        {
            CellScript cell = Cell<CellScript>(views[i].cell, Content(panel), i, panel.gameObject, i);
            // The Info button is a child of its cell, at x = 360 inside it, and calls the named
            // method on the panel rather than on the cell.
            Btn(views[i].cell + " Info", cell.transform, 360, 5, 90, 30, "Info", panel, views[i].info);
        }
        // The object is marked as a prefab but the typed script is returned, so each caller takes
        // .gameObject.
        panel.gameObject.MarkAsPrefab();
        return panel;
    }

    /// <summary>
    /// Each tuple pairs a cell caption with the name of the panel method its Info button calls.
    /// </summary>
    private static GameObject ViewsMessier(GameObject viewsInfo) => Views<ViewsMessierScript>("Messier Views", "Messier Objects", viewsInfo, new[]
    {
        ("All Messier Objects", "ShowAllMessierObjectsInfo"),
        ("Messier Open Clusters", "ShowMessierOpenClustersInfo"),
        ("Messier Diffuse Nebulae", "ShowMessierDiffuseNebulaeInfo"),
        ("Messier Planetary Nebulae", "ShowMessierPlanetaryNebulaeInfo"),
        ("Messier Globular Clusters", "ShowMessierGlobularClustersInfo"),
        ("Messier Galaxies", "ShowMessierGalaxiesInfo")
    }).gameObject;

    private static GameObject ViewsGalaxies(GameObject viewsInfo) => Views<ViewsGalaxiesScript>("Galaxies Views", "Galaxies", viewsInfo, new[]
    {
        ("All Galaxies", "ShowAllGalaxiesInfo"),
        ("Local Group", "ShowLocalGroupInfo"),
        ("M 81 Group", "ShowM81GroupInfo"),
        ("Centaurus A Group", "ShowCentaurusAGroupInfo"),
        ("M 83 Group", "ShowM83GroupInfo"),
        ("Sculptor Group", "ShowSculptorGroupInfo"),
        ("M 94 Group", "ShowM94GroupInfo"),
        ("M 101 Group", "ShowM101GroupInfo"),
        ("M 51 Group", "ShowM51GroupInfo"),
        ("Leo I Group", "ShowLeoIGroupInfo"),
        ("Leo Triplet Group", "ShowLeoTripletGroupInfo")
    }).gameObject;

    private static GameObject ViewsDiffuseNebulae(GameObject viewsInfo) => Views<ViewsDiffuseNebulaeScript>("Diffuse Nebulae Views", "Diffuse Nebulae", viewsInfo, new[]
    {
        ("All Diffuse Nebulae", "ShowAllDiffuseNebulaeInfo"),
        ("Emission Nebulae", "ShowEmissionNebulaeInfo"),
        ("Reflection Nebulae", "ShowReflectionNebulaeInfo"),
        ("Emission+Reflection Nebulae", "ShowEmissionPlusReflectionNebulaeInfo")
    }).gameObject;

    private static GameObject ViewsGlobularClusters(GameObject viewsInfo) => Views<ViewsGlobularClustersScript>("Globular Clusters Views", "Globular Clusters", viewsInfo, new[]
    {
        ("All Globular Clusters", "ShowAllGlobularClustersInfo"),
        ("High Metallicity Globulars", "ShowHighMetallicityGlobularsInfo"),
        ("Low Metallicity Globulars", "ShowLowMetallicityGlobularsInfo"),
        ("Core-Collapsed Globulars", "ShowCoreCollapsedGlobularsInfo"),
        ("Non Core-Collapsed Globulars", "ShowNonCoreCollapsedGlobularsInfo")
    }).gameObject;

    /// <summary>
    /// A single view, so this panel has one row.
    /// </summary>
    private static GameObject ViewsOBAssociations(GameObject viewsInfo) => Views<ViewsOBAssocScript>("OB Associations Views", "OB Associations", viewsInfo, new[]
    {
        ("All OB Associations", "ShowAllOBAssociationsInfo")
    }).gameObject;

    private static GameObject ViewsOpenClusters(GameObject viewsInfo) => Views<ViewsOpenClustersScript>("Open Clusters Views", "Open Clusters", viewsInfo, new[]
    {
        ("All Open Clusters", "ShowAllOpenClustersInfo"),
        ("Young Open Clusters", "ShowYoungOpenClustersInfo"),
        ("Old Open Clusters", "ShowOldOpenClustersInfo"),
        ("High Metallicity Clusters", "ShowHighMetallicityClustersInfo"),
        ("Low Metallicity Clusters", "ShowLowMetallicityClustersInfo")
    }).gameObject;

    private static GameObject ViewsConstellations(GameObject viewsInfo)
    {
        // No rows are made here. Rows come from tableCellPrefab under scrollViewContent, which is
        // the plain content area.
        var panel = Panel<ViewsConstellationsScript>("Constellations Views", "Constellations", true);
        panel.viewsInfoPanelPrefab = viewsInfo;
        panel.scrollViewContent = Content(panel).gameObject;
        var cell = UI("Constellation Cell", null, 0, 0, CellWidth, CellHeight, typeof(Image), typeof(Button), typeof(ConstellationsCellScript)).GetComponent<ConstellationsCellScript>();
        cell.GetComponent<Button>().onClick.AddPersistentListener(cell, "OnClick");
        cell.mainText = Label("Name", cell.transform, 10, 0, 330, CellHeight, "");
        // Unlike Views, this Info button calls InfoClicked on the row's own cell script.
        Btn("Info Button", cell.transform, 360, 5, 90, 30, "Info", cell, "InfoClicked");
        panel.tableCellPrefab = cell.gameObject.MarkAsPrefab();
        return panel.gameObject.MarkAsPrefab();
    }

    private static GameObject VisibilityMenu()
    {
        var menu = Panel<MenuVisibilityScript>("Visibility Menu", "Visibility", true);
        // The row number doubles as the cell index.
        CheckedCellScript Check(string name, int row) => Cell<CheckedCellScript>(name, Content(menu), row, menu.gameObject, row);
        menu.showGalacticAxesScript = Check("Galactic Axes", 0);
        menu.showThinDiskScript = Check("Thin Disk", 1);
        menu.showThickDiskScript = Check("Thick Disk", 2);
        menu.showGalacticBulgeScript = Check("Galactic Bulge", 3);
        menu.showStellarHaloScript = Check("Stellar Halo", 4);
        menu.showDarkMatterHaloScript = Check("Dark Matter Halo", 5);
        menu.scaleDeepSkyObjectsScript = Check("Scale Deep-Sky Objects", 6);
        menu.showFPSScript = Check("Show FPS", 7);
        return menu.gameObject.MarkAsPrefab();
    }

    private static GameObject LabelsMenu()
    {
        var menu = Panel<MenuLabelsScript>("Labels Menu", "Labels", true);
        CheckedCellScript Check(string name, int row) => Cell<CheckedCellScript>(name, Content(menu), row, menu.gameObject, row);
        // The layout is a caption at 10 to 190, the slider at 200 to 380, and the value text at
        // 390 to 460. The slider takes whole numbers only and reports to the cell's
        // SliderValueChanged.
        SliderCellScript SliderCell(string name, int row, float min, float max)
        {
            SliderCellScript cell = Cell<SliderCellScript>(name, Content(menu), row, menu.gameObject, row);
            Label("Text", cell.transform, 10, 0, 180, CellHeight, name);
            cell.slider = UI(name + " Slider", cell.transform, 200, 5, 180, 30, typeof(Slider)).GetComponent<Slider>();
            cell.slider.minValue = min;
            cell.slider.maxValue = max;
            cell.slider.wholeNumbers = true;
            cell.slider.onValueChanged.AddPersistentListener(cell, "SliderValueChanged");
            cell.valueText = Label("Value", cell.transform, 390, 0, 70, CellHeight, "");
            return cell;
        }
        menu.labelArmsScript = Check("Label Spiral Arms", 0);
        menu.labelBrightStarsScript = Check("Label Bright Stars", 1);
        // The bright star limit runs from -2 to 6, and the deep-sky limit below from 0 to 20.
        menu.brightStarsLimitScript = SliderCell("Bright Star Limit", 2, -2, 6);
        menu.labelDeepSkyScript = Check("Label Deep-Sky Objects", 3);
        menu.deepSkyLimitScript = SliderCell("Deep-Sky Limit", 4, 0, 20);
        menu.showConstellationLabelsGVScript = Check("Constellation Labels in Galaxy View", 5);
        menu.showConstellationLabelsSVScript = Check("Constellation Labels in Sky View", 6);
        menu.showConstellationSectorsScript = Check("Constellation Sectors", 7);
        // A plain, unchecked cell in the last row (y = 320).
        menu.removeAllLabelsScript = Cell<CellScript>("Remove All Labels", Content(menu), 8, menu.gameObject, 8);
        return menu.gameObject.MarkAsPrefab();
    }

    private static GameObject HelpPanel()
    {
        var help = Panel<HelpScript>("Help Panel", "Help", true);
        // The help text fills the whole content area and starts empty.
        help.helpText = Label("Help Text", Content(help), 0, 0, CellWidth, 720, "");
        return help.gameObject.MarkAsPrefab();
    }

    private static GameObject AnnouncementPanel()
    {
        var go = UI("Announcement Panel", null, 0, 0, 600, 400, typeof(Image), typeof(AnnouncementPanelScript));
        var rt = (RectTransform) go.transform;
        // Switching anchors and pivot to the centre, with anchoredPosition still (0, 0) from UI,
        // centres the 600 by 400 panel in its parent.
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
        go.GetComponent<Image>().color = PanelColor;
        var panel = go.GetComponent<AnnouncementPanelScript>();
        panel.titleText = Label("Announcement Title", go.transform, 20, 340, 560, 40, "");
        panel.messageText = Label("Announcement Message", go.transform, 20, 80, 560, 250, "");
        // The button captions start empty; the Text of each is stored so the panel script can set
        // them.
        panel.okButtonText = Btn("OK Button", go.transform, 20, 20, 200, 40, "", panel, "OKClicked").transform.Find("Text").GetComponent<Text>();
        panel.actionButtonText = Btn("Action Button", go.transform, 380, 20, 200, 40, "", panel, "ActionClicked").transform.Find("Text").GetComponent<Text>();
        return go.MarkAsPrefab();
    }

    private static GameObject CanvasPrefab()
    {
        // Sized to the screen at build time, with no parent.
        GameObject canvasObj = UI("Canvas", null, 0, 0, Screen.width, Screen.height, typeof(Canvas), typeof(CanvasScaler), typeof(CanvasScript));
        var canvas = canvasObj.GetComponent<CanvasScript>();

        // The sky view fills everything above the 60-unit toolbar and starts on a black
        // background.
        var sky = UI("Sky View Panel", canvasObj.transform, 0, 60, Screen.width, Screen.height - 60, typeof(Image), typeof(SkyViewScript));
        sky.GetComponent<Image>().color = Color.black;
        var skyScript = sky.GetComponent<SkyViewScript>();
        skyScript.content = (RectTransform) UI("Sky", sky.transform, 0, 0, Screen.width, Screen.height - 60).transform;
        // Detached prefabs: an 8 by 8 marker and a 200 by 20 label.
        skyScript.markerPrefab = UI("Marker", null, 0, 0, 8, 8, typeof(Image)).MarkAsPrefab();
        skyScript.labelPrefab = Label("Sky Label", null, 0, 0, 200, 20, "").gameObject.MarkAsPrefab();
        canvas.skyViewPanel = sky;

        canvas.toolbar = UI("Toolbar", canvasObj.transform, 0, 0, Screen.width, 60, typeof(Image));
        canvas.toolbar.GetComponent<Image>().color = new Color(0.1f, 0.1f, 0.1f);
        Transform bar = canvas.toolbar.transform;
        string[] tools = { "Search", "Info", "Views", "Menu", "Help", "Night Vision" };
        for (int i = 0; i < tools.Length; i++)
        {
            // The handler name drops the spaces and adds "Clicked", so "Night Vision" calls
            // NightVisionClicked. Buttons step 110 apart from x = 10, putting the last one at 560.
            Btn(tools[i] + " Tool", bar, 10 + i * 110, 10, 100, 40, tools[i], canvas, tools[i].Replace(" ", "") + "Clicked");
        }
        canvas.galaxyBtn = Btn("Galaxy Tool", bar, 700, 10, 100, 40, "Galaxy");
        // Both buttons call the same ToggleSkyView and pass themselves, so the handler can tell
        // which one was pressed.
        canvas.galaxyBtn.onClick.AddPersistentListener(canvas, "ToggleSkyView", canvas.galaxyBtn);
        canvas.skyBtn = Btn("Sky Tool", bar, 810, 10, 100, 40, "Sky");
        canvas.skyBtn.onClick.AddPersistentListener(canvas, "ToggleSkyView", canvas.skyBtn);
        canvas.galaxyBtnImage = canvas.galaxyBtn.GetComponent<Image>();
        canvas.skyBtnImage = canvas.skyBtn.GetComponent<Image>();
        // As OurGalaxy.SkyViewVisibilityChanged colours them for the galaxy view
        canvas.galaxyBtnImage.color = new Color(0.8117647f, 0.8117647f, 0.3882353f);
        canvas.skyBtnImage.color = new Color(0.5372549f, 0.5372549f, 0.38039216f);
        // Zoom buttons sit at x = 920 and 980.
        canvas.zoomInBtn = ZoomButton("Zoom In", bar, 920, "+", canvas);
        canvas.zoomOutBtn = ZoomButton("Zoom Out", bar, 980, "-", canvas);
        // Distance and FOV share x = 1050, stacked at y 30 and 0. The labels reach x = 1920 (1850
        // + 70) whatever the screen width is.
        canvas.distanceLabel = Label("Distance Label", bar, 1050, 30, 280, 30, "");
        canvas.fovLabel = Label("FOV Label", bar, 1050, 0, 280, 30, "");
        canvas.quickInfoLabel = Label("Quick Info Label", bar, 1340, 15, 500, 30, "");
        canvas.fpsLabel = Label("FPS Label", bar, 1850, 15, 70, 30, "");
        return canvasObj.MarkAsPrefab();
    }

    /// <summary>A button held down to zoom: pressing and releasing reach the canvas script.</summary>
    private static Button ZoomButton(string name, Transform bar, float x, string caption, CanvasScript canvas)
    {
        // No onClick listener here; zooming runs on press and release instead.
        Button button = Btn(name, bar, x, 10, 50, 40, caption);
        var trigger = button.gameObject.AddComponent<EventTrigger>();
        foreach (var (type, method) in new[] { (EventTriggerType.PointerDown, "ZoomBtnDown"), (EventTriggerType.PointerUp, "ZoomBtnUp") })
        {
            var entry = new EventTrigger.Entry { eventID = type };
            // Each entry passes the button itself, so one ZoomBtnDown/ZoomBtnUp pair serves both
            // zoom buttons.
            entry.callback.AddPersistentListener(canvas, method, button);
            trigger.triggers.Add(entry);
        }
        return button;
    }
}
