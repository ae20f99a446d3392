using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The sky as seen from the Sun, in a plain projection of RA and Dec onto the content rectangle:
/// RA runs from 24h at the left edge to 0h at the right edge, Dec from -90 at the bottom to +90 at
/// the top. A marker stands for each shown object, a label beside each object that is labelled
/// in the galaxy view, and the constellation names where they stand while they are set to show.
/// The user's scale zooms about the centre and the user's offsets move the picture.
/// </summary>
public class SkyViewScript : MonoBehaviour
{
    private const float ZOOM_PER_SECOND = 2;
    private const float MIN_SCALE = 1;
    private const float MAX_SCALE = 64;
    private const float LABEL_GAP = 10;

    public RectTransform content;
    public GameObject markerPrefab;     // a small UI Image
    public GameObject labelPrefab;      // a UI Text

    private bool _hasStarted;
    private ZoomType _zoomType = ZoomType.None;
    private readonly List<DSO> _markerDSOs = new List<DSO>();
    private readonly List<GameObject> _markers = new List<GameObject>();
    private readonly List<DSO> _labelDSOs = new List<DSO>();
    private readonly List<GameObject> _labels = new List<GameObject>();
    private readonly List<int> _constLabelIndexes = new List<int>();
    private readonly List<GameObject> _constLabels = new List<GameObject>();

    public bool HasStarted { get { return _hasStarted; } }

    void Start()
    {
        _hasStarted = true;
        UpdateDSOs();
        UpdateConstLabelsVisibility();
    }

    void Update()
    {
        if (_zoomType == ZoomType.None)
            return;

        SettingsValues vals = OurGalaxy.settingsMgr.values;
        float factor = Mathf.Pow(ZOOM_PER_SECOND, Time.deltaTime);
        if (_zoomType == ZoomType.ZoomOut)
            factor = 1 / factor;
        float oldScale = vals.skyViewUserScale;
        vals.skyViewUserScale = Mathf.Clamp(oldScale * factor, MIN_SCALE, MAX_SCALE);

        // The offsets grow with the scale, so the point at the centre of the panel stays there.
        float ratio = vals.skyViewUserScale / oldScale;
        vals.skyViewUserOffsetX *= ratio;
        vals.skyViewUserOffsetY *= ratio;
        Layout();
    }

    public void SetViewActive(bool active)
    {
        gameObject.SetActive(active);
        // Nothing is updated while the panel is hidden, so it is built again when shown. Before its
        // Start has run, Start builds it.
        if (active && _hasStarted)
        {
            UpdateDSOs();
            UpdateConstLabelsVisibility();
        }
    }

    public void StartZoom(ZoomType zoomType)
    {
        _zoomType = zoomType;
    }

    public void StopZoom()
    {
        _zoomType = ZoomType.None;
    }

    /// <summary>
    /// Called before night vision destroys the canvas and loads a new one.
    /// </summary>
    public void PrepareForReload()
    {
        StopZoom();
        _markerDSOs.Clear();
        _markers.Clear();
        _labelDSOs.Clear();
        _labels.Clear();
        _constLabelIndexes.Clear();
        _constLabels.Clear();
    }

    /// <summary>
    /// One marker for each shown object.
    /// </summary>
    public void UpdateDSOs()
    {
        DestroyAll(_markers);
        _markerDSOs.Clear();
        foreach (DSO dso in Database.DeepSkyObjects)
        {
            if (dso.Visible)
            {
                _markers.Add(Create(markerPrefab, dso.DisplayName, new Vector2(0.5f, 0.5f)));
                _markerDSOs.Add(dso);
            }
        }
        UpdateDSOLabels();
    }

    /// <summary>
    /// One label for each shown object that carries a label in the galaxy view.
    /// </summary>
    public void UpdateDSOLabels()
    {
        DestroyAll(_labels);
        _labelDSOs.Clear();
        foreach (DSO dso in Database.DeepSkyObjects)
        {
            if (dso.Visible && dso.GVLabelTransform != null)
            {
                GameObject label = Create(labelPrefab, dso.DisplayName + " Label", new Vector2(0, 0.5f));
                label.GetComponent<Text>().text = dso.DisplayName;
                _labels.Add(label);
                _labelDSOs.Add(dso);
            }
        }
        Layout();
    }

    public void UpdateSelectedObject()
    {
        Layout();
    }

    public void UpdateConstLabelsVisibility()
    {
        DestroyAll(_constLabels);
        _constLabelIndexes.Clear();
        if (OurGalaxy.settingsMgr.values.showConstellationLabelsSV)
        {
            string[] names = ConstellationData.ConstellationNames;
            for (int i = 0; i < names.Length; i++)
            {
                GameObject label = Create(labelPrefab, names[i] + " Label", new Vector2(0.5f, 0.5f));
                Text text = label.GetComponent<Text>();
                text.text = names[i];
                text.fontStyle = FontStyle.Italic;
                _constLabels.Add(label);
                _constLabelIndexes.Add(i);
            }
        }
        Layout();
    }

    /// <summary>
    /// Places and colours every marker and label; those that fall outside the content are hidden.
    /// </summary>
    public void Layout()
    {
        OurGalaxy ourGalaxy = OurGalaxy.instance;
        DSO selected = ourGalaxy.SelectedDSO;

        for (int i = 0; i < _markers.Count; i++)
        {
            DSO dso = _markerDSOs[i];
            Place(_markers[i], dso.RA, dso.Dec, 0);
            _markers[i].GetComponent<Image>().color = dso == selected ? ourGalaxy.SelectedDSOColor : ourGalaxy.UnselectedDSOColor;
        }

        for (int i = 0; i < _labels.Count; i++)
        {
            DSO dso = _labelDSOs[i];
            Place(_labels[i], dso.RA, dso.Dec, LABEL_GAP);
            _labels[i].GetComponent<Text>().color = dso == selected ? ourGalaxy.SelectedDSOColor : ourGalaxy.UnselectedDSOColor;
        }

        Color constColor = Utility.NightVisionColor(new Color(0.6f, 0.6f, 0.6f));
        for (int i = 0; i < _constLabels.Count; i++)
        {
            int index = _constLabelIndexes[i];
            Place(_constLabels[i], ConstellationData.LabelRAs[index], ConstellationData.LabelDecs[index], 0);
            _constLabels[i].GetComponent<Text>().color = constColor;
        }
    }

    private GameObject Create(GameObject prefab, string objName, Vector2 pivot)
    {
        GameObject obj = Instantiate(prefab, content, false);
        obj.name = objName;
        RectTransform rt = obj.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = pivot;
        return obj;
    }

    private static void DestroyAll(List<GameObject> objs)
    {
        foreach (GameObject obj in objs)
        {
            Destroy(obj);
        }
        objs.Clear();
    }

    /// <summary>
    /// Puts obj where RA (hours) and Dec (degrees) fall, shifted right by dx, relative to the
    /// centre of the content.
    /// </summary>
    private void Place(GameObject obj, double ra, double dec, float dx)
    {
        SettingsValues vals = OurGalaxy.settingsMgr.values;
        float width = content.rect.width;
        float height = content.rect.height;
        float x = (float) (0.5 - ra / 24.0) * width * vals.skyViewUserScale + vals.skyViewUserOffsetX;
        float y = (float) (dec / 180.0) * height * vals.skyViewUserScale + vals.skyViewUserOffsetY;
        obj.SetActive(Mathf.Abs(x) <= width / 2 && Mathf.Abs(y) <= height / 2);
        obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(x + dx, y);
    }
}
