/*
 * Drives a Unity galaxy viewer from one MonoBehaviour: Start builds the scene and restores
 * settings, Update handles zoom, animation, scrolling, keys, mouse and touch, and LateUpdate
 * redoes clip planes, scales, alphas and labels only when the camera has moved. The camera orbits
 * targetObj through an AimConstraint. Panning converts the camera position into spherical
 * coordinates relative to the target, changes theta and phi, and converts back. Deep-sky objects
 * from Database are split by type into nine particle systems, and their labels are created or
 * destroyed from magnitude limits, selection and manual labelling. Modal panels live on a stack,
 * at most one Animation subclass moves the camera or target at a time, and zeroing
 * _lastWorldCameraPos is the shared signal that forces the next LateUpdate to redo the
 * camera-dependent layout.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Random = System.Random;

/// <summary>
/// Scene controller. Start stores it in the static instance, and PushModal reaches the canvas
/// through that instance.
/// </summary>
public class OurGalaxy : MonoBehaviour {
    // Constants Used in Calculations
    public const float SCENE_SCALE = 1f; // Our Galaxy Universe units per light year
    // We usually think of parallax stars as having magnitudes of 0 to 2, so we need
    // this to be pretty big so that the stars don't all look the same size.
    public const float BASE_DPI = 218;			// Standard iOS DPI
    /// <summary>
    /// Reference distance for label and sun scaling. At this camera distance a label gets exactly
    /// defaultLabelScale, and at twice the distance it gets twice that. ResetOrientation also
    /// places the camera this far down the -z axis.
    /// </summary>
    public const float DEFAULT_CAMERA_DISTANCE = 160000.0f;
    public const float DEFAULT_FOV = 45.0f;
    /// <summary>
    /// Used in three ways: as the sun's base scale, as the near clip plane at the farthest zoom
    /// range, and as the factor that scales version-0 saved positions in ApplySettings.
    /// </summary>
    public const float DEFAULT_SUN_SCALE = 1000.0f;
    public const float GAL_IMAGE_WIDTH_IN_LIGHT_YEARS = 137400.0f;
    public const float SUN_X = -26500.0f;
    public const float SUN_Y = 0.0f;
    public const float SUN_Z = -55.8f;
    /// <summary>
    /// Converts light years to parsecs in the distance-modulus term that ParticleSizeFor uses for
    /// star sizes.
    /// </summary>
    public const float LIGHT_YEARS_PER_PARSEC = 3.26156f;
    public const string OUR_GALAXY_FILE_EXTENSION = ".ourgalaxy";
    public const float PI = UnityEngine.Mathf.PI;
    public const float HALF_PI = PI / 2;

    /// <summary>
    /// Assigned in Start. PushModal parents panels to instance._canvas, so no modal can be pushed
    /// before Start runs.
    /// </summary>
    public static OurGalaxy instance;
    /// <summary>
    /// Created in Start. Most of the *Changed handlers read settingsMgr.values, so they must not
    /// run earlier.
    /// </summary>
    public static SettingsMgr settingsMgr;

    // Mgr:
    public EventSystem eventSystem;
    public Camera cameraComp;
    /// <summary>
    /// The point the camera aims at and orbits. Start replaces any inspector value with a fresh
    /// empty GameObject placed at the galaxy's position.
    /// </summary>
    public GameObject targetObj;

    // Particle Systems Prefab:
    public GameObject galaxyObj;
    public GameObject sunObj;
    public ParticleSystem bulgeParticleSystem;
    public ParticleSystem thinDiskParticleSystem;
    public ParticleSystem dustParticleSystem;
    /// <summary>
    /// AdjustStarScales reads each particle's randomSeed as an index into Database.DeepSkyObjects,
    /// which relies on UpdateDSOParticles having written it that way.
    /// </summary>
    public ParticleSystem starParticleSystem;
    public ParticleSystem obAssocParticleSystem;
    public ParticleSystem ocParticleSystem;
    public ParticleSystem dnEParticleSystem;
    public ParticleSystem dnRParticleSystem;
    public ParticleSystem dnERParticleSystem;
    public ParticleSystem pnParticleSystem;
    public ParticleSystem gcParticleSystem;
    public ParticleSystem glxParticleSystem;
   
    // Particle System Textures:
    public Texture starTexture;
    public Texture starTexture_Night;
    public Texture obAssocTexture;
    public Texture obAssocTexture_Night;
    public Texture ocTexture;
    public Texture ocTexture_Night;
    public Texture dnETexture;
    public Texture dnETexture_Night;
    public Texture dnRTexture;
    public Texture dnRTexture_Night;
    public Texture dnERTexture;
    public Texture dnERTexture_Night;
    public Texture pnTexture;
    public Texture pnTexture_Night;
    public Texture gcTexture;
    public Texture gcTexture_Night;
    public Texture glxTexture;
    public Texture glxTexture_Night;

    // Prefabs:
    public GameObject searchPanelPrefab;
    public GameObject infoPanelPrefab;
    public GameObject viewsPanelPrefab;
    public GameObject menuPanelPrefab;
    public GameObject helpPanelPrefab;
    public GameObject galacticAxesPrefab;
    public GameObject spiralArmLabelsPrefab;
    public GameObject constellationSectorsPrefab;
    public GameObject thinDiskPrefab;
    public GameObject thickDiskPrefab;
    public GameObject stellarHaloPrefab;
    public GameObject galacticBulgePrefab;
    public GameObject darkMatterHaloPrefab;
    public GameObject dsoLabelPrefab;
    public GameObject constLabelPrefab;
    public GameObject canvasPrefab;
	public GameObject announcementPrefab;

    /// <summary>
    /// Start and any screen-height change overwrite this through SetDefaultLabelScale, so the
    /// inspector value only lasts until then.
    /// </summary>
    public float defaultLabelScale = 1000f;

  	/// <summary>
  	/// Open panels, topmost last. HideModal hit-tests only the top panel, and PushModal copies the
  	/// top panel's position and size onto a newly stacked one.
  	/// </summary>
  	private readonly Stack<GameObject> _modalWindowStack = new Stack<GameObject> ();

	/// <summary>
	/// Set 1.5 seconds into the future on every twelfth counted call to AskForReview.
	/// </summary>
	private double _askForReviewTime;

	private GameObject _canvas;
	/// <summary>
	/// Screen height divided by 750 on small screens, otherwise 1. PushModal divides pixel heights
	/// by it to get canvas units.
	/// </summary>
	private float _screenScale = 1f;

    private GameObject _toolbar;
    private Button _zoomInBtn;
    private Button _zoomOutBtn;
    private Button _galaxyBtn;
    private Button _skyBtn;
    private Image _galaxyBtnImage;
    private Image _skyBtnImage;
    private GameObject _skyViewPanel;
    private SkyViewScript _skyViewScript;

    private Text _distanceLabel;
    private Text _fovLabel;
    private Text _quickInfoLabel;
    private Text _fpsLabel;
    /// <summary>
    /// Non-null while the quick-info fade coroutine runs. ShowQuickInfo uses this to pick the
    /// restart path, which skips the fade-in.
    /// </summary>
    private Coroutine _quickInfoCoroutine;

    /// <summary>
    /// ZoomBy never leaves the camera closer than this to the target. AdjustDSOLabels also uses it
    /// as its distance ratio.
    /// </summary>
    private const float MIN_ZOOM_DISTANCE = 1.0f;

    /// <summary>
    /// A release within this time of the previous release counts as a double click. A single
    /// click's hit test is held back for the same time, so that a second click can still turn it
    /// into a double click.
    /// </summary>
    private const double DOUBLE_CLICK_TIME = 0.33; // seconds
    /// <summary>
    /// Must equal the length and order of _particleSystems, _dsoTextures and _dsoTextures_Night as
    /// built in Start, and must match the indexes returned by Utility.DSOIndex.
    /// </summary>
    private const int NUM_DSO_PARTICLE_SYSTEMS = 9;

    /// <summary>
    /// Starts at 0, so the first LateUpdate always runs the screen-size relayout.
    /// </summary>
    private int _lastScreenHeight;
    /// <summary>
    /// Toolbar height in canvas units, captured in LoadCanvas. PushModal keeps the first panel at
    /// least 15 units above it.
    /// </summary>
    private float _toolbarHeight;

    private AimConstraint _cameraAimConstraint;
    private GameObject _universeObj;
    private GameObject _searchPanel;
    private GameObject _galacticAxesObj;
    private GameObject _spiralArmLabelsObj;
    private GameObject _constellationSectorsObj;
    private GameObject _galacticBulgeObj;
    private GameObject _thinDiskObj;
    private GameObject _thickDiskObj;
    private GameObject _stellarHaloObj;
    private GameObject _darkMatterHaloObj;
    private Renderer _galaxyRenderer;
    private Renderer _bulgeParticleRenderer;
    private Renderer _thinDiskParticleRenderer;
    private Renderer _dustParticleRenderer;
    private Color _bulgeParticleColor;
    private Color _thinDiskParticleColor;
    private Color _dustParticleColor;
    private ParticleSystem[] _particleSystems;
    /// <summary>
    /// Each particle renderer's minParticleSize as set in the inspector, saved in Start. This lets
    /// ScaleDeepSkyObjectsChanged restore the sizes after setting them to zero.
    /// </summary>
    private float[] _particleSystemMinSizes;
    private Texture[] _dsoTextures;
    private Texture[] _dsoTextures_Night;

    /// <summary>
    /// Vector3.zero means no pan is in progress. The first frame of a drag only records the
    /// position and moves nothing.
    /// </summary>
    private Vector3 _lastPanPosition = Vector3.zero;
   	/// <summary>
   	/// Multiplier on drag-to-angle conversion, recomputed by AdjustPanSensitivity whenever the
   	/// camera moves.
   	/// </summary>
   	private float _panSensitivity = 1.0f;
    /// <summary>
    /// The night-vision state the scene objects were last colored for. NightVisionChanged reads it
    /// to choose between colorizing in place and rebuilding from prefabs.
    /// </summary>
    private bool _showingNightVision;

    /// <summary>
    /// Finger positions from the previous two-finger frame. The next pinch frame compares its
    /// finger spread against them.
    /// </summary>
    private Vector2[] _lastZoomPositions;

    /// <summary>
    /// Exponential moving averages of per-frame pan deltas. On release they seed
    /// PanInertiaAnimation.
    /// </summary>
    private float _deltaXAvg;
	private float _deltaYAvg;
	private bool _mouseDown;
	private Vector3 _initialDownPosition;
	/// <summary>
	/// Set on a plain release that was not a double click. Update runs the selection hit test once
	/// DOUBLE_CLICK_TIME has passed with no second click.
	/// </summary>
	private bool _waitingForHitTest;
	/// <summary>
	/// When true, ZoomIfNeeded eases the zoom rate down to 1 over 0.25 seconds and then stops
	/// zooming.
	/// </summary>
	private bool _zoomRampDown;
	private double _zoomRampDownStart;
	/// <summary>
	/// Zoom rate base. The camera distance is multiplied or divided by this value once per second
	/// of held zoom.
	/// </summary>
	private double _baseZoomPerSec;
	private double _lastZoomTime;
	private DSO _selectedDSO;
	/// <summary>
	/// The visibility the selected object had before SelectDSO forced it visible. It is restored
	/// when the selection moves to another object.
	/// </summary>
	private bool _selectedDSOWasVisible;
	/// <summary>
	/// The camera position seen by the last LateUpdate relayout. Setting it to Vector3.zero forces
	/// the next relayout, unless the camera really sits at the origin.
	/// </summary>
	private Vector3 _lastWorldCameraPos = Vector3.zero;
	/// <summary>
	/// True once a two-finger gesture has started. Both the pinch and the switch back to a
	/// one-finger pan depend on it.
	/// </summary>
	private bool _wasZoomingLastFrame;
    private int _frameCount;
    private float _timeSinceFrameCount;
	private float _nearestObject;

    /// <summary>
    /// At most one animation runs at a time. Assigning a new one replaces the current one, and
    /// AnimateIfNeeded clears it when Update reports completion.
    /// </summary>
    private Animation _animation;
	private enum PanType {
		None,
		Left,
		Right,
		Up,
		Down
	}
	/// <summary>
	/// Direction read by PanAnimation every frame. It is set by double clicks and by the arrow
	/// keys.
	/// </summary>
	private PanType _panType;

	private double _lastUpTime;
	private double _lastDownTime;
	/// <summary>
	/// Stays magenta until Start calls SetColorsForTheme, which assigns the theme colors.
	/// </summary>
	private Color _sunColor = Color.magenta;
	private Color _unselectedDSOColor = Color.magenta;
	private Color _selectedDSOColor = Color.magenta;
	/// <summary>
	/// Modifier state tracked from key down and key up events in HandleKeys, because the shortcuts
	/// are matched on the letter's key-up.
	/// </summary>
	private bool _shiftDown;
  	private bool _commandDown;
	private bool _altDown;
    private bool _needColorUpdate;
    private string _settingsURL;

	/// <summary>
	/// ZoomIfNeeded does nothing while this is None. StartZoom and StopZoom set it.
	/// </summary>
	public ZoomType ZoomValue { get; set; }

	public GameObject Canvas { get { return _canvas; } }

	public bool HasModalPanels { get { return _modalWindowStack.Count > 0; } }

	public float ScreenScale { get { return _screenScale; } }

	public DSO SelectedDSO { get { return _selectedDSO; } }

	public Color SunColor { get { return _sunColor; } }

	public Color UnselectedDSOColor { get { return _unselectedDSOColor; } }

	public Color SelectedDSOColor { get { return _selectedDSOColor; } }

	public SkyViewScript SkyViewScript { get { return _skyViewScript; } }

	/// <summary>
	/// True only after the sky view script has started and its panel is active. Callers use it to
	/// skip sky-view updates otherwise.
	/// </summary>
	public bool SkyViewWantsUpdate
    {
        get { return _skyViewScript.HasStarted && _skyViewPanel.activeSelf; }
    }

	// Safe Area for notch etc:
	private static float BottomSafeInset() {
		return 0;
	}

	private static float LeftSafeInset() {
		return 0;
	}

	/// <summary>
	/// Sets material alphas from the camera position. The thin disk and dust follow the camera's
	/// angle out of the plane, the dust also follows distance from galaxyObj, and the galaxy image
	/// follows distance to the sun.
	/// </summary>
	private void AdjustAlphas() {
        var camPos = cameraComp.transform.position;
        // This scheme makes the dust and Thin Disk plane cecome fainter as you get closer to the plane
        var distToGalCenter = Utility.DistanceBetweenInLY(cameraComp.gameObject, galaxyObj);
        // Elevation is atan(z / cylindrical radius), measured from the world origin rather than
        // from galaxyObj. It is 0 in the plane and π/2 over a pole.
        var radiusInGXY = (float) Math.Sqrt (camPos.x * camPos.x + camPos.y * camPos.y);
        var angle = (float) Math.Abs (Math.Atan (camPos.z / radiusInGXY));
        // Maps an angle of 0 to 1 and π/2 to 0, then takes the eighth power. For example, π/4
        // gives 0.5, and 0.5^8 is about 0.004, so alpha falls off steeply with angle.
        var alpha = Utility.LinearFunction (angle, 0, 1, HALF_PI, 0);
        alpha = (float) Math.Pow (alpha, 8);

        var dustAlpha = (float) Math.Pow (alpha, 2);
        // Dust distance factor: 0 at 10000 ly and 1 at 80000 ly, then raised to the fourth power.
        // At 45000 ly, 0.5 becomes 0.0625.
        var dustDistAlpha = Utility.LinearFunction (distToGalCenter, 10000, 0, 80000, 1);
        dustDistAlpha = (float) Math.Pow (dustDistAlpha, 4);
        
        // Alphas are multiplied by the base colors captured in Start, not by the current material
        // alpha. This stops repeated calls from compounding the fade.
        var material = _thinDiskParticleRenderer.material;
        var thinDiskColor = material.color;
        thinDiskColor.a = alpha * _thinDiskParticleColor.a;
        material.color = thinDiskColor;

        material = _dustParticleRenderer.material;
        var dustColor = material.color;
        dustColor.a = dustAlpha * dustDistAlpha * _dustParticleColor.a;
        material.color = dustColor;

        var sunDistToGalCenter = Utility.DistanceBetweenInLY(cameraComp.gameObject, sunObj);
        // Uses the camera's distance to the sun. Galaxy image alpha runs from 0.2 at the sun to
        // 0.88 at 50000 ly.
        var galaxyAlpha = Utility.LinearFunction(sunDistToGalCenter, 0,  0.2f, 50000, 0.88f);
        material = _galaxyRenderer.material;
		var matColor = material.color;
		matColor.a = galaxyAlpha;
		material.color = matColor;
	}

    private void AdjustColorsIfNeeded() {
        // The flag is cleared first, so SetColorsForTheme triggers exactly one recolor of the
        // galaxy, labels, sun, DSO textures and background particles on the next Update.
        if (_needColorUpdate) {
            _needColorUpdate = false;
            var nv = Utility.NightVision;
            var whiteColor = nv ? new Color(0.75f, 0, 0) : Color.white;
            _galaxyRenderer.material.color = whiteColor;
            UpdateDSOLabelsColor();
            UpdateConstLabelsColor();

            sunObj.GetComponent<Renderer>().material.color = _sunColor;
            // The sun label keeps the selection color when the sun is the selected object.
            SetLabelColor(Database.sunDSO, _selectedDSO == Database.sunDSO ? _selectedDSOColor : _sunColor);

            // Other DSO's
            for (var i = 0; i < NUM_DSO_PARTICLE_SYSTEMS; ++i)
            {
                // The day and night texture arrays share their index order with _particleSystems,
                // so slot i always texture-swaps the matching system.
                var tex = nv ? _dsoTextures_Night[i] : _dsoTextures[i];
                var o = _particleSystems[i];
                var r = o.GetComponent<Renderer>();
                r.material.mainTexture = tex;
            }

            // Tints are derived from the colors captured in Start, so switching night vision on
            // and off repeatedly always returns to the original colors.
            var bulgeParticleColor = nv ? Utility.NightVisionColor(_bulgeParticleColor) : _bulgeParticleColor;
            _bulgeParticleRenderer.material.color = bulgeParticleColor;
            var thinDiskParticleColor = nv ? Utility.NightVisionColor(_thinDiskParticleColor) : _thinDiskParticleColor;
            _thinDiskParticleRenderer.material.color = thinDiskParticleColor;
            var dustParticleColor = nv ? Utility.NightVisionColor(_dustParticleColor) : _dustParticleColor;
            _dustParticleRenderer.material.color = dustParticleColor;
        }
	}

	/// <summary>
	/// Sizes and orients galactic-view constellation labels. The base scale follows the camera's
	/// distance to the sun, and labels beyond 1.6 times that distance, or nearer than 1/1.6 of it,
	/// are rescaled in proportion.
	/// </summary>
	private void AdjustConstLabels() 
    {
        if (!settingsMgr.values.showConstellationLabelsGV)
			return;

        var cameraObj = cameraComp.gameObject;
        var cameraTransform = cameraComp.transform;
        var distToSun = Utility.DistanceBetweenInLY(cameraObj, sunObj);
        // At the default 160000 ly this equals defaultLabelScale.
        var scale = defaultLabelScale * (distToSun / DEFAULT_CAMERA_DISTANCE);

        foreach (var c in Database.ConstellationLabels) 
        {
            if (c.gvLabelTransform != null) 
            {
                var s = scale;
                var distToTarget = Utility.DistanceBetweenInLY(cameraObj.transform.position, c.gvLabelTransform.position);
				if (distToTarget > distToSun * 1.6f) 
                {
					// Example: with the sun at 160000 ly, a label at 512000 ly exceeds the 256000
					// ly band edge and is doubled.
					s = s * distToTarget / (distToSun * 1.6f);
				} 
                else if (distToTarget < distToSun / 1.6f) 
                {
					s = s * distToTarget / (distToSun / 1.6f);
				}

				// Matches the camera's forward and up vectors so the text always faces the viewer
				// upright.
				c.gvLabelTransform.rotation = Quaternion.LookRotation(cameraTransform.forward, cameraTransform.up);
				c.gvLabelTransform.localScale = new Vector3(s, s, s);
			}
		}
	}

	/// <summary>
	/// Sizes, orients and offsets the labels of visible DSOs, then the sun label. The base scale
	/// follows the camera's distance to the target.
	/// </summary>
	private void AdjustDSOLabels() 
    {
        var cameraObj = cameraComp.gameObject;
        var cameraTransform = cameraComp.transform;
        var distToTarget = Utility.DistanceBetweenInLY(cameraObj, targetObj);
        var scale = defaultLabelScale * (distToTarget / DEFAULT_CAMERA_DISTANCE);

		foreach (var dso in Database.DeepSkyObjects) 
        {
            if (dso.Visible && dso.GVLabelTransform != null) 
            {
				var s = scale;
				var distToDSO = Utility.DistanceBetweenInLY(cameraObj.transform.position, dso.ParticlePosition);
				// Because MIN_ZOOM_DISTANCE is 1, either branch gives s = scale × distToDSO /
				// distToTarget. A label therefore grows with its own distance: a DSO three times
				// farther than the target gets a label three times larger.
				if (distToDSO > distToTarget * MIN_ZOOM_DISTANCE) 
                {
					s = s * distToDSO / (distToTarget * MIN_ZOOM_DISTANCE);
				} 
                else if (distToDSO < distToTarget / MIN_ZOOM_DISTANCE) 
                {
					s = s * distToDSO / (distToTarget / MIN_ZOOM_DISTANCE);
				}

                var rectTransform = dso.GVLabelTransform;
                rectTransform.rotation = Quaternion.LookRotation(cameraTransform.forward, cameraTransform.up);
                rectTransform.localScale = new Vector3(s, s, s);

                // Adjust pivot of label to center it around the particle
                var pivot = new Vector2(-0.2f - (dso.ParticleSize.x / 2 / s), (0.3f - (dso.ParticleSize.y / 3 / s)));
                rectTransform.pivot = pivot;
            }
		}

        // Adjust the sun
        var sunT = Database.sunDSO.GVLabelTransform;
        var distToSun = Utility.DistanceBetweenInLY(cameraComp.gameObject, sunObj);
        // The sun label stops growing beyond 250000 ly.
        if (distToSun > 250000)
        {
            distToSun = 250000;
        }
		var sunScale = defaultLabelScale * 1.1f * (distToSun / DEFAULT_CAMERA_DISTANCE);
		// The sun label is hidden when the camera is within 1.5 ly of the sun.
		sunT.gameObject.SetActive(distToSun > 1.5f);
		sunT.localScale = new Vector3(sunScale, sunScale, sunScale);
		sunT.rotation = Quaternion.LookRotation(cameraTransform.forward, cameraTransform.up);
	}

	/// <summary>
	/// Widens the clip range in steps as the camera moves away from the target. Up close, the near
	/// plane stays at 1.01 so nearby objects are not clipped. Beyond 100000 ly, the near plane
	/// moves out to DEFAULT_SUN_SCALE to keep depth precision over a far plane of 1e11.
	/// </summary>
	private void AdjustNearFarClipPlane() {
        var distToTarget = Utility.DistanceBetweenInLY(cameraComp.gameObject, targetObj);
        if (distToTarget < 100) {
            cameraComp.nearClipPlane = 1.01f;
            cameraComp.farClipPlane = 1.0e8f;
        }
        else if (distToTarget < 100000) {
            cameraComp.nearClipPlane = 10;
            cameraComp.farClipPlane = 1.0e9f;
        }
        else {
            cameraComp.nearClipPlane = DEFAULT_SUN_SCALE;
            cameraComp.farClipPlane = 1.0e11f;
        }
	}

    /// <summary>
    /// Scales the constellation sectors, galactic axes and sun in proportion to camera distance so
    /// they keep a similar on-screen size.
    /// </summary>
    private void AdjustOtherScales()
    {
        float scale;
		var cameraObj = cameraComp.gameObject;
        var distToSun = Utility.DistanceBetweenInLY(cameraObj, sunObj);
        if (_constellationSectorsObj != null)
        {
            // Small screens use 1500 instead of 1000 as the sector base scale.
            scale = (Utility.IsSmallScreen() ? 1500 : DEFAULT_SUN_SCALE) * distToSun / DEFAULT_CAMERA_DISTANCE;
            _constellationSectorsObj.transform.localScale = new Vector3(scale, scale, scale);
        }
        if (_galacticAxesObj != null)
        {
            var distToCenter = Utility.DistanceBetweenInLY(cameraComp.gameObject, targetObj);
            scale = distToCenter / DEFAULT_CAMERA_DISTANCE;
            // The axes are hidden within 6 ly of the target.
            _galacticAxesObj.SetActive(distToCenter > 6);
            _galacticAxesObj.transform.localScale = new Vector3(scale, scale, scale);
        }
        
        // Like the sun label, the sun model stops growing beyond 250000 ly.
        if (distToSun > 250000)
        {
            distToSun = 250000;
        }
        // At the default distance this gives 1000 × 1.5 = 1500, doubled to 3000 on small screens.
        scale = DEFAULT_SUN_SCALE * distToSun / DEFAULT_CAMERA_DISTANCE * 1.5f;
        if (Utility.IsSmallScreen())
        {
            scale *= 2;
        }
		sunObj.transform.localScale = new Vector3(scale, scale, scale);
	}

	/// <summary>
	/// Lowers pan speed when close to the target and at low elevation angles. The distance factor
	/// runs from 0.2 at 100 ly to 1 at 100000 ly, the angle factor from 0.2 at 0 rad to 1 at 0.1
	/// rad, and the smaller of the two is used.
	/// </summary>
	private void AdjustPanSensitivity() {
		// Adjust pan sensitivity proportionately to the zoomed-out amount
        var distToTarget = Utility.DistanceBetweenInLY(cameraComp.gameObject, targetObj);
        var distFactor = Utility.LinearFunction(distToTarget, 100, 0.2f, 100000, 1);

        // Give less sensitivity towards the poles
        var currentPos = cameraComp.transform.position;
        var currentTarget = targetObj.transform.position;
		var dx = currentPos.x - currentTarget.x;
		var dy = currentPos.y - currentTarget.y;
		var dz = currentPos.z - currentTarget.z;
		var r = (float) Math.Sqrt(dx * dx + dy * dy);
		var angle = (float) Math.Abs (Math.Atan (dz / r));
		var angleFactor = Utility.LinearFunction (angle, 0, 0.2f, 0.1f, 1f);

        _panSensitivity = Math.Min(distFactor, angleFactor);
	}

    /// <summary>
    /// Resizes only the star particles each time the camera moves, since star size depends on
    /// camera distance. It also stores each size back on the DSO so hit tests and label pivots use
    /// the current size.
    /// </summary>
    private void AdjustStarScales() {
		var numParticles = starParticleSystem.particleCount;
        var particles = new ParticleSystem.Particle[numParticles];
		starParticleSystem.GetParticles(particles, numParticles);

        for (var i = 0; i < numParticles; ++i) {
            // randomSeed was set to the DSO's index in Database.DeepSkyObjects by
            // UpdateDSOParticles.
            var dso = Database.DeepSkyObjects[(int) particles[i].randomSeed];
			var size = ParticleSizeFor(dso);
            particles[i].startSize3D = size;
			dso.ParticleSize = size;
		}

		starParticleSystem.SetParticles(particles);
	}

    /// <summary>
    /// Advances the current animation and drops it when Update returns true. An animation can also
    /// clear mgr._animation itself while updating.
    /// </summary>
    private void AnimateIfNeeded(float timeStep) {
        if (_animation != null) {
            if (_animation.Update(timeStep))
                _animation = null;
        }
	}
	
	/// <summary>
	/// Moves the camera, up vector and target to the saved values, then rebuilds visible objects,
	/// the selection, every overlay toggle and manual labels from the saved list.
	/// </summary>
	public void ApplySettings(SettingsValues values) {
		var newCameraPosition = new Vector3(values.cameraX, values.cameraY, values.cameraZ);
		var newCameraUp = new Vector3(values.cameraUpX, values.cameraUpY, values.cameraUpZ);
		var newTargetPosition = new Vector3(values.targetX, values.targetY, values.targetZ);

		// Upgrade old settings to new positions
		if (values.version == 0) {
			// Version-0 settings stored positions 1000 times smaller. A saved camera x of -26.5,
			// for example, becomes -26500.
			newCameraPosition *= DEFAULT_SUN_SCALE;
			newCameraUp *= DEFAULT_SUN_SCALE;
			newTargetPosition *= DEFAULT_SUN_SCALE;
		}

		cameraComp.transform.position = newCameraPosition;
		SetAimConstraintWorldUp (newCameraUp);
		SetTargetPosition(newTargetPosition);
        LookAtTarget();

		var dsos = new List<DSO>();
		var labeledDSOs = new List<DSO>();
		DSO selectedDSO = null;
		// Saved objects that cannot be found are skipped. The selection is matched by comparing
		// the Names string, so an unmatched selection becomes null.
		foreach (var saved in values.savedDSOs) {
			var o = Database.FindDSOWith (saved.Type, saved.Names, saved.Constellation);
			if (o != null) {
				dsos.Add (o);
				if (saved.ManuallyLabeled) {
					labeledDSOs.Add (o);
				}
			}
			if (saved.Names == values.selectedDSO) {
				selectedDSO = o;
			}
		}

		ShowDSOs(dsos);
		// The sun is not looked up through the saved list, so it is recognized by this fixed name
		// string.
		if (values.selectedDSO == "Sun, Sol") {
			SelectDSO (Database.sunDSO);
		} else {
			SelectDSO (selectedDSO);
		}
		// Each handler reads the newly applied values, so the overlays and view panels match the
		// restored settings.
		LabelArmsChanged ();
        ShowConstellationSectorsChanged();
		LabelConstellationsSVChanged ();
		LabelConstellationsGVChanged ();
		ShowAxesChanged ();
		ShowThinDiskChanged ();
		ShowThickDiskChanged ();
		ShowGalacticBulgeChanged ();
		ShowStellarHaloChanged ();
		ShowDarkMatterHaloChanged ();
        ScaleDeepSkyObjectsChanged();
		SkyViewVisibilityChanged ();
		// Manual labels are applied last and flagged ManuallyLabeled, so the final UpdateDSOLabels
		// keeps them even when they fall outside the magnitude limits.
		foreach (var dso in labeledDSOs) {
			LabelDSO (dso, true);
			dso.ManuallyLabeled = true;
		}
		UpdateDSOLabels (DSO.AllTypes);
	}

	/// <summary>
	/// Counts calls in Utility.AskForReviewCount. A negative stored value opts out for good. On
	/// every twelfth call it schedules _askForReviewTime 1.5 seconds ahead and resets the count;
	/// for example, a stored 11 becomes 12, schedules, and stores 0.
	/// </summary>
	public void AskForReview()
    {
        int counter = Utility.AskForReviewCount;

        if (counter < 0)
        {
            // Don't bother me!
            return;
        }

        counter++;

        if (counter >= 12)
        {
		    _askForReviewTime = Utility.CurrentTimeInSeconds() + 1.5;
            counter = 0;
        }
        Utility.AskForReviewCount = counter;
	}

    // Handles ourgalaxy:// URLs
	private void Awake() 
    {
        if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            return;
        }

        Application.deepLinkActivated += OnDeepLinkActivated;
 		if (!string.IsNullOrEmpty(Application.absoluteURL)) {
            // Cold start and Application.absoluteURL not null so process Deep Link.
            Debug.Log("Deep Link from Awake: ");
			OnDeepLinkActivated(Application.absoluteURL);
		}
	}

    private void OnDeepLinkActivated(string url)
    {
        // The download runs as a coroutine so the frame loop keeps going while the settings are
        // fetched.
        StartCoroutine(DownloadSettings(url));
    }

	/// <summary>
	/// Moves only the target, over 0.5 seconds, while the camera stays put. Any running animation
	/// is replaced.
	/// </summary>
	public void CenterOnGalacticCore() {
		_animation = new SetTargetAnimation (this, 0.5f, galaxyObj.transform.position);
	}

	public void CenterOnSun() {
		_animation = new SetTargetAnimation (this, 0.5f, sunObj.transform.position);
	}

	public void CenterOnSelectedObject() {
		// Does nothing when no object is selected.
		if (_selectedDSO != null)
			_animation = new SetTargetAnimation (this, 0.5f, ParticlePositionFor (_selectedDSO));
	}

	private void CheckForAnnouncement() {
		// Starts an asynchronous download. The result is handled in CheckForAnnouncementCallback.
		Uri uri = new Uri("https://" + Utility.ServerHost + "/OurGalaxyAnnouncement.txt");
		WebClient wc = new WebClient();
		wc.DownloadStringCompleted += CheckForAnnouncementCallback;
		wc.DownloadStringAsync(uri);
	}

	/// <summary>
	/// Turns the downloaded text into an announcement panel. Empty text or text equal to the last
	/// stored announcement shows nothing, and download errors are only logged.
	/// </summary>
	private void CheckForAnnouncementCallback(object sender, DownloadStringCompletedEventArgs e) {
		string title = "";
		string message = "";
		string okTitle = "";
		string actionTitle = "Our Galaxy";
		string actionUrl = "";
		var wc = (WebClient) sender;
		// Unsubscribing and disposing first makes every WebClient one-shot, whatever the outcome.
		wc.DownloadStringCompleted -= CheckForAnnouncementCallback;
		wc.Dispose();
		if (e.Error != null) {
			Debug.Log(e.Error.Message);
			return;
		}
		var result = e.Result;

		const string lastAnnouncementKey = "LastAnnouncementStr";
		var lastAnnouncement = PlayerPrefs.GetString(lastAnnouncementKey, "");

		// Don't show the same thing twice
		if (result == lastAnnouncement) {
			return;
		}

		// The new text is stored before the empty check, so an empty announcement also replaces
		// the stored one. A later repeat of an older announcement would then show again.
		PlayerPrefs.SetString(lastAnnouncementKey, result);

		if (result.Length == 0) {
			// Nothing new to announce!
			return;
		}
		// Walks the JSON tokens. For each known property name it reads the next token as the
		// value; for any other name it reads one token past it. Fields left unset keep their
		// defaults, including "Our Galaxy" as the action title.
		using (var reader = new Newtonsoft.Json.JsonTextReader(new StringReader(result))) {
			while (reader.Read()) {
				if (reader.TokenType == Newtonsoft.Json.JsonToken.PropertyName) {
					if (reader.Value == null)
						continue;
					if (reader.Value.Equals ("title") && reader.Read ()) {
						title = Convert.ToString(reader.Value);
					} else if (reader.Value.Equals ("message") && reader.Read ()) {
						message = Convert.ToString(reader.Value);
					} else if (reader.Value.Equals ("okTitle") && reader.Read ()) {
						okTitle = Convert.ToString(reader.Value);
					} else if (reader.Value.Equals ("actionTitle") && reader.Read ()) {
						actionTitle = Convert.ToString(reader.Value);
					} else if (reader.Value.Equals ("actionURL") && reader.Read ()) {
						actionUrl = Convert.ToString(reader.Value);
					} else {
						Debug.Log(string.Format("Unhandled PropertyName reading settings: {0}", reader.Value));
						reader.Read(); // Swallow the unknown property
					}
				}
			}

            // The panel is built after the whole text has been read, even when no known fields
            // matched.
            var announcementPanel = Instantiate(announcementPrefab);
            var announcementPanelScript = announcementPanel.GetComponent<AnnouncementPanelScript>();
            announcementPanelScript.SetValues (title, message, okTitle, actionTitle, actionUrl);
            announcementPanel.transform.SetParent(_canvas.transform, false);
            announcementPanel.transform.SetAsLastSibling();
			// Our announcements are centered up and it's more predictable to hard code it that way
			var announcementTransform = announcementPanel.GetComponent<RectTransform>();
			var canvasTransform = _canvas.GetComponent<RectTransform>();
			var pivot = canvasTransform.pivot;
			announcementTransform.anchoredPosition = pivot;

			if (Utility.NightVision) {
				Utility.ColorizeForNightVision(announcementPanel);
			}
        }
	}

    private bool CheckForURLDownload() {
        return false;
    }

    /// <summary>
    /// Instantiates the shared DSO label prefab at a world position and returns its RectTransform
    /// and text. The caller stores both and must destroy the GameObject later.
    /// </summary>
    public (RectTransform, TMP_Text) CreateLabel(Vector3 position, string text, float fontSize, FontStyles style) {
        var label = Instantiate(dsoLabelPrefab);
        label.transform.position = position;

        var textComp = label.GetComponent<TMP_Text>();
        textComp.text = text;
		textComp.fontStyle = style;
		textComp.fontSize = fontSize;

        return (label.transform as RectTransform, textComp);
    }

    /// <summary>
    /// Creates the label at the object's catalog position with font size 20, colored by whether the
    /// object is the current selection.
    /// </summary>
    private void CreateLabelForDSO(DSO dso) {
        var position = ParticlePositionFor (dso);
        var pair = CreateLabel(position, dso.DisplayName, 20, FontStyles.Normal);
        var rt = pair.Item1;
        var text = pair.Item2;
        dso.GVLabelTransform = rt;
        dso.GVLabelTextComp = text;
        SetLabelColor(dso, dso == _selectedDSO ? _selectedDSOColor : _unselectedDSOColor);
	}

    public bool CanDoTouch()
    {
        // Touch handling is used only on iPhone and Android builds that report touch support.
        return (Input.touchSupported && (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android));
    }

    /// <summary>
    /// Destroys the label and clears both references, so a later null check shows the label is
    /// gone.
    /// </summary>
    private void DestroyLabelForDSO(DSO dso) {
		if (dso.GVLabelTransform != null) {
			Destroy (dso.GVLabelTransform.gameObject);
			dso.GVLabelTransform = null;
			dso.GVLabelTextComp = null;
		}
	}

	private IEnumerator DownloadSettings (string urlStr) {
        // A culling mask of 0 hides every layer while the download runs. It is set back to -1 (all
        // layers) afterwards, whether or not the download succeeded.
        cameraComp.cullingMask = 0;

		// The custom scheme prefix is swapped for https, so the rest of the deep link becomes the
		// download address.
		urlStr = urlStr.Replace ("ourgalaxy://", "https://");
        Debug.Log ("Downloading settings: " + urlStr);
        var webRequest = new UnityWebRequest (urlStr) {
            redirectLimit = 32,
            downloadHandler = new DownloadHandlerBuffer ()
        };
        yield return webRequest.SendWebRequest ();
        if (webRequest.result != UnityWebRequest.Result.Success)
            Debug.Log (webRequest.error);
        else
        {
            Debug.Log ("Read settings: " + webRequest.downloadHandler.text);
            // The second argument is passed through as true to SettingsMgr.ReadFromString.
            settingsMgr.ReadFromString (webRequest.downloadHandler.text, true);
        }
        webRequest.Dispose ();

        cameraComp.cullingMask = -1;
    }

    /// <summary>
    /// Ends a press and records its release time, which the next release compares against
    /// DOUBLE_CLICK_TIME. Zeroed pan positions make the next press start a fresh pan.
    /// </summary>
    private void FinishMouseDown() {
		_mouseDown = false;
		_lastUpTime = Utility.CurrentTimeInSeconds ();
        _wasZoomingLastFrame = false;
        _lastPanPosition = Vector3.zero;
        _initialDownPosition = Vector3.zero;
    }

    /// <summary>
    /// Rotates an angle by π while keeping it within (-π, π]. For example, 0.5 becomes 0.5 - π ≈
    /// -2.64, -1 becomes π - 1 ≈ 2.14, and 0 becomes π.
    /// </summary>
    private static float FlipTheta(float theta) {
		return theta > 0.0f ? theta - PI : theta + PI;
	}

	/// <summary>
	/// Splits the screen into a 3×3 grid. The middle column's bottom and top cells and the middle
	/// row's left and right cells start a 3600-second pan. Corners and the center do nothing.
	/// </summary>
	private void HandleDoubleClick() {
		_panType = PanType.None;
		var mp = Input.mousePosition;
		// 1/3 Test for up/down
		if (mp.x > (Screen.width / 3.0f) && mp.x < (Screen.width * 2.0f / 3.0f)) {
			// Unity's mouse y starts at the bottom of the screen, so the bottom-middle cell gives
			// Up and the top-middle cell gives Down.
			if (mp.y < (Screen.height / 3.0f)) {
				_panType = PanType.Up;
			} else if (mp.y > (Screen.height * 2.0f / 3.0f)) {
				_panType = PanType.Down;
			}
		}
		// 1/3 Test for left/right
		else if (mp.x < (Screen.width / 3.0f)) {
			if (mp.y > (Screen.height / 3.0f) && mp.y < (Screen.height * 2.0f / 3.0f)) {
				_panType = PanType.Left;
			}
		} else {
			if (mp.y > (Screen.height / 3.0f) && mp.y < (Screen.height * 2.0f / 3.0f)) {
				_panType = PanType.Right;
			}
		}
        // Only animate if we found an in-range value
        if (_panType != PanType.None)
        {
            _animation = new PanAnimation(this, 3600);
        }
	}

    /// <summary>
    /// Finds the nearest visible DSO whose particle square or label text is under the pointer. With
    /// labelOnly it toggles that object's label; otherwise it selects the object and shows quick
    /// info. If no DSO is hit in select mode, it tries the sun label, then a physics ray against
    /// objects named "Sun" or "Galaxy".
    /// </summary>
    private void HandleHitTest(bool labelOnly) 
    {
        DSO closest = null;
        var distance = float.MaxValue;

        // First check for hit on DSO
        foreach (var dso in Database.DeepSkyObjects) 
        {
            if (dso.Visible)
            {
                var position = dso.ParticlePosition;
                var size = dso.ParticleSize;
                var maxSize = Math.Max(size.x, size.y);
                var distToDSO = Vector3.Distance(position, cameraComp.transform.position);
				// The hit square is at least 50 pixels wide, so tiny or distant particles stay
				// clickable.
				var onScreenSize = Math.Max(Utility.AngularSizeOnScreen (maxSize, distToDSO, cameraComp), 50);
                var pos3 = cameraComp.WorldToScreenPoint(position);
                var p = new Rect(pos3.x - (onScreenSize / 2.0f), pos3.y - (onScreenSize / 2.0f), onScreenSize, onScreenSize);
                if (p.Contains(Input.mousePosition)) 
                {
                    if (distToDSO < distance) 
                    {
                        closest = dso;
                        distance = distToDSO;
                    }
                }

                if (LabelClicked(dso)) 
                {
                    // Label hits are ranked by the catalog position's distance, so the nearest
                    // candidate wins whether a particle or a label was hit.
                    position = ParticlePositionFor(dso);
                    distToDSO = Vector3.Distance(position, cameraComp.transform.position);
                    if (distToDSO < distance) 
                    {
                        closest = dso;
                        distance = distToDSO;
                    }
                }
            }
        }

        if (distance < float.MaxValue) 
        {
            if (labelOnly)
            {
                if (closest.GVLabelTransform != null) 
                {
                    // Toggles the label: an existing one is removed and its manual flag cleared,
                    // and a missing one is created and flagged so UpdateDSOLabels keeps it.
                    LabelDSO(closest, false);
                    closest.ManuallyLabeled = false;
                }
                else 
                {
                    LabelDSO(closest, true);
                    closest.ManuallyLabeled = true;
                }
            }
            else 
            {
                SelectDSO(closest);
                ShowQuickInfo();
            }
        }

        // If no DSO's hit, check for Sun or galaxy hit
        if (!labelOnly && distance == float.MaxValue) { 

            // Check for sun hit
            if (LabelClicked(Database.sunDSO))
            {
                SelectDSO(Database.sunDSO);
                ShowQuickInfo();
                return;
            }

            // Start enables Physics.queriesHitBackfaces, so this ray can also hit colliders from
            // their back faces.
            if (Physics.Raycast(cameraComp.ScreenPointToRay(Input.mousePosition), out var hit)) {
				var hitObj = hit.collider.gameObject;
                if (hitObj.name == "Sun")
                {
                    SelectDSO(Database.sunDSO);
                    ShowQuickInfo();
                    return;
                }
            
                // Check for galaxy hit
                if (hitObj.name == "Galaxy")
				{
					// A galaxy hit clears the selection, so quick info shows "Milky Way Galaxy".
					SelectDSO(null);
					ShowQuickInfo();
					return;
                }
            }
        }
    }

	/// <summary>
	/// Tracks the modifier keys first, then matches at most one shortcut per frame through the
	/// else-if chain. Both Control and Command set _commandDown, so either works. Shortcuts fire on
	/// the letter's key-up.
	/// </summary>
	private void HandleKeys() {

            if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift))
            {
                _shiftDown = true;
            }
            if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
            {
                _shiftDown = false;
			    // Continue getting KeyUp commands even if shift is let up first
            }

            if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl))
            {
                _commandDown = true;
            }
            if (Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl))
            {
                _commandDown = false;
            }

		    if (Input.GetKeyDown (KeyCode.LeftCommand) || Input.GetKeyDown (KeyCode.RightCommand))
			    _commandDown = true;
		    if (Input.GetKeyUp (KeyCode.LeftCommand) || Input.GetKeyUp (KeyCode.RightCommand))
			    _commandDown = false;

		    if (Input.GetKeyDown (KeyCode.LeftAlt) || Input.GetKeyDown (KeyCode.RightAlt))
			    _altDown = true;
		    if (Input.GetKeyUp(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.RightAlt))
			    _altDown = false;

        // Shortcuts, zooming and arrow panning are ignored while any modal panel is open. Escape
        // is still handled below.
        if (!HasModalPanels) {
            if (Input.GetKeyUp(KeyCode.R) && _altDown && _commandDown)
                ResetOrientation ();
            else if (Input.GetKeyUp(KeyCode.F) && _altDown && _commandDown)
                OrientToFace ();
            else if (Input.GetKeyUp(KeyCode.E) && _altDown && _commandDown)
                OrientToEdge ();
            else if (Input.GetKeyUp(KeyCode.C) && _altDown && _commandDown)
                CenterOnGalacticCore ();
            else if (Input.GetKeyUp(KeyCode.S) && _altDown && _commandDown)
                CenterOnSun ();
            else if (Input.GetKeyUp(KeyCode.O) && _altDown && _commandDown)
                CenterOnSelectedObject ();

            else if (Input.GetKeyUp(KeyCode.F) && _shiftDown && _commandDown)
                SearchClicked ();
            else if (Input.GetKeyUp(KeyCode.I) && _shiftDown && _commandDown)
                InfoClicked ();
            else if (Input.GetKeyUp(KeyCode.S) && _shiftDown && _commandDown)
                ViewsClicked ();
            else if (Input.GetKeyUp(KeyCode.V) && _shiftDown && _commandDown) {
                // Toggles by passing whichever button the current view is not.
                ToggleSkyView (settingsMgr.values.showingSkyView ? _galaxyBtn : _skyBtn);
            }
            else if (Input.GetKeyUp(KeyCode.N) && _shiftDown && _commandDown)
                NightVisionClicked ();
            else if (Input.GetKeyUp(KeyCode.M) && _shiftDown && _commandDown)
                MenuClicked ();
            else if (Input.GetKeyUp(KeyCode.H) && _shiftDown && _commandDown)
			    HelpClicked ();

            else if (Input.GetKeyDown(KeyCode.UpArrow) && _commandDown)
			    StartZoom (ZoomType.ZoomIn);
            else if (Input.GetKeyUp(KeyCode.UpArrow) && _commandDown)
			    StopZoom ();
            else if (Input.GetKeyDown(KeyCode.DownArrow) && _commandDown)
			    StartZoom (ZoomType.ZoomOut);
            else if (Input.GetKeyUp(KeyCode.DownArrow) && _commandDown)
			    StopZoom ();

		    // Panning keys
            else if (Input.GetKeyUp (KeyCode.LeftArrow)) {
                // A plain arrow starts a long pan in that direction. Pressing the same arrow again
                // while its pan is running stops it, and a different arrow switches direction.
                if (_panType == PanType.Left && _animation != null)
                {
                    _panType = PanType.None;
                    _animation = null;
                }
                else
                {
				    _panType = PanType.Left;
                    _animation = new PanAnimation(this, 3600);
                }
		    }
            else if (Input.GetKeyUp (KeyCode.RightArrow)) {
			    if (_panType == PanType.Right && _animation != null) {
				    _panType = PanType.None;
				    _animation = null;
			    } else {
				    _panType = PanType.Right;
				    _animation = new PanAnimation (this, 3600);
			    }
		    }
            else if (Input.GetKeyUp (KeyCode.UpArrow)) {
			    if (_panType == PanType.Up && _animation != null) {
				    _panType = PanType.None;
				    _animation = null;
			    } else {
				    _panType = PanType.Up;
				    _animation = new PanAnimation (this, 3600);
			    }
		    }
            else if (Input.GetKeyUp (KeyCode.DownArrow)) {
			    if (_panType == PanType.Down && _animation != null) {
				    _panType = PanType.None;
				    _animation = null;
			    } else {
				    _panType = PanType.Down;
				    _animation = new PanAnimation (this, 3600);
			    }
		    }
        }
        // Always do this last so it can't cause deferred actions
        if (Input.GetKeyUp (KeyCode.Escape))
        {
            // On Android, Escape with no open panels quits the app. Otherwise it closes every open
            // panel.
            if (Application.platform == RuntimePlatform.Android && _modalWindowStack.Count == 0)
            {
                Application.Quit ();
            }
            PopModalTo (null);
        }
    }

    /// <summary>
    /// The first frame of a drag only records the pointer position; later frames pan by the
    /// movement since the previous frame.
    /// </summary>
    private void HandleMouse() 
    {
        // Start of a pan
        if (_lastPanPosition == Vector3.zero)
        {
            _lastPanPosition = Input.mousePosition;
        }
        // Pan in progress
        else if (_lastPanPosition != Vector3.zero)
        {
            PanCamera(Input.mousePosition);
		}
	}

    /// <summary>
    /// One finger pans and two fingers pinch-zoom. Any other finger count ends the zoom state.
    /// </summary>
    private void HandleTouch() 
    {
		switch (Input.touchCount)
        {
			case 1: // Pan
            {
                var touch = Input.GetTouch(0);
				// After a pinch, the pan origin and press time are reset, so lifting one finger
				// continues as a fresh pan instead of jumping the view.
				if (_wasZoomingLastFrame) {
					// Fix to begin panning without jerking the view
					// since we have been zooming up to this point
					_wasZoomingLastFrame = false;
					_lastPanPosition = Vector3.zero;
					_initialDownPosition = touch.position;
					_lastDownTime = Utility.CurrentTimeInSeconds();
					_mouseDown = true;
				}

				// Start of a pan
				if (_lastPanPosition == Vector3.zero) {
					_lastPanPosition = touch.position;
				}
				// Pan in progress
				else if (_lastPanPosition != Vector3.zero) {
					PanCamera (touch.position);
				}
				break;
			}
			case 2: // Zoom
            {
                var positions = new[]
                {
                    Input.GetTouch(0).position,
                    Input.GetTouch(1).position
                };

                // The first two-finger frame only records positions, because there is no previous
                // spread to compare against.
                if (!_wasZoomingLastFrame) {
					_wasZoomingLastFrame = true;
                } else {
                    var xs = positions[0].x - positions[1].x;
                    var ys = positions[0].y - positions[1].y;
                    var lens = Math.Sqrt(xs * xs + ys * ys);

                    var xx = _lastZoomPositions[0].x - _lastZoomPositions[1].x;
                    var yy = _lastZoomPositions[0].y - _lastZoomPositions[1].y;
                    var lenOld = Math.Sqrt(xx * xx + yy * yy);

                    // Passes sqrt(old spread / new spread) as the distance factor. Spreading the
                    // fingers from 100 to 400 pixels gives sqrt(0.25) = 0.5, which halves the
                    // camera's distance to the target.
                    ZoomBy((float) Math.Sqrt(lenOld / lens));
				}

				_lastZoomPositions = positions;
				break;
			}
			default:
				_wasZoomingLastFrame = false;
				break;
		}
	}

	public void HelpClicked() {
        // If any panel is open, the button closes all of them and returns, so pressing it again
        // acts as a toggle.
        if (HideModal(true))
            return;
        
		// Every opening of Help also posts the current settings to the server.
		StartCoroutine(UploadSettingsData());
		var helpPanel = Instantiate(helpPanelPrefab);
		PushModal(helpPanel);
	}

	/// <summary>
	/// Closes every panel when forced, or when the pointer is outside the top panel's rect offset
	/// by its anchored position. It returns true only when it closed something, so callers can
	/// consume the click.
	/// </summary>
	public bool HideModal(bool force) {
		if (_modalWindowStack.Count > 0) {
			var pos = (Vector2) Input.mousePosition;
			var rectTransform = _modalWindowStack.Peek().GetComponent<RectTransform>();
			var rect = rectTransform.rect;
			var anchoredPosition = rectTransform.anchoredPosition;
			rect.x += anchoredPosition.x;
			rect.y += anchoredPosition.y;
			if (force || !rect.Contains(pos)) {
				PopModalTo(null);
                return true;
			}
		}

		return false;
	}

	public void InfoClicked() {
        if (HideModal (true))
            return;

        var objectInfoPanel = Instantiate(infoPanelPrefab);
		// The info panel shows the current selection, which may be null.
		objectInfoPanel.GetComponent<ObjectInfoScript> ().currentDSO = _selectedDSO;
		PushModal(objectInfoPanel);
	}

	/// <summary>
	/// The next LateUpdate redoes all camera-dependent layout, since the real camera position
	/// almost never equals Vector3.zero.
	/// </summary>
	private void InvalidateLastCameraPosition() {
		_lastWorldCameraPos = Vector3.zero;
	}

    private bool IsClickOnGameObject()
    {
        // On touch devices the UI check uses the first touch's finger id rather than the mouse
        // pointer.
        if (CanDoTouch())
            return EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId);

        return EventSystem.current.IsPointerOverGameObject();
    }

	/// <summary>
	/// Creates and colorizes the spiral-arm labels the first time they are enabled. Disabling
	/// deactivates them and drops the reference, so enabling them again instantiates a fresh copy.
	/// </summary>
	public void LabelArmsChanged() 
    {
        if (settingsMgr.values.labelArms) 
        {
		    if (_spiralArmLabelsObj == null) 
            {
				_spiralArmLabelsObj = Instantiate(spiralArmLabelsPrefab);
				Utility.ColorizeForNightVision (_spiralArmLabelsObj);
			}
			_spiralArmLabelsObj.SetActive(true);
		} 
        else 
        {
            if (_spiralArmLabelsObj != null)
            {
				_spiralArmLabelsObj.SetActive(false);
				_spiralArmLabelsObj = null;
			}
		}
		InvalidateLastCameraPosition ();
	}

	/// <summary>
	/// Reports a click only when the pointer is over an actual word of an active label, not merely
	/// inside the label's rectangle.
	/// </summary>
	private bool LabelClicked(DSO dso) {

	    if (dso.GVLabelTransform == null)
            return false;
	    if (!dso.GVLabelTransform.gameObject.activeSelf)
            return false;
		if (TMP_TextUtilities.FindIntersectingWord(dso.GVLabelTextComp, Input.mousePosition, cameraComp) == -1)
            return false;

        return true;
	}

	/// <summary>
	/// When enabled, creates missing constellation labels at their catalog positions with font size
	/// 22, then colors them. When disabled, destroys every existing one.
	/// </summary>
	public void LabelConstellationsGVChanged() {
        if (settingsMgr.values.showConstellationLabelsGV) {
            foreach (var c in Database.ConstellationLabels) {
                if (c.gvLabelTransform == null) {
                    var label = Instantiate(constLabelPrefab);
                    label.transform.position = new Vector3(c.x, c.y, c.z) * SCENE_SCALE;
                    var textComp = label.GetComponent<TMP_Text>();
                    textComp.text = c.name;
                    textComp.fontSize = 22;
                    c.gvLabelTransform = label.transform;
                    c.gvLabelTextComp = textComp;
                }
            }
            UpdateConstLabelsColor ();
		    InvalidateLastCameraPosition ();
        } else {
            foreach (var c in Database.ConstellationLabels) {
                if (c.gvLabelTransform != null) {
					Destroy (c.gvLabelTransform.gameObject);
					c.gvLabelTransform = null;
					c.gvLabelTextComp = null;
				}
			}
		}
	}

	public void LabelConstellationsSVChanged() {
        if (SkyViewWantsUpdate) {
			_skyViewScript.UpdateConstLabelsVisibility ();
		}
	}

	/// <summary>
	/// Idempotent in both directions. It does not change ManuallyLabeled; callers set that flag
	/// themselves.
	/// </summary>
	public void LabelDSO(DSO dso, bool labeled) {
        if (labeled) {
		    if (dso.GVLabelTransform == null) {
				CreateLabelForDSO(dso);
		    }
		}
        else {
            if (dso.GVLabelTransform != null) {
				Destroy (dso.GVLabelTransform.gameObject);
				dso.GVLabelTransform = null;
				dso.GVLabelTextComp = null;
			}
		}
	}

	public void LabelDSOsChanged() {
        UpdateDSOLabels(DSO.DeepSkyTypes);
    }

	public void LabelStarsChanged() {
        UpdateDSOLabels(DSO.StarTypes);
    }

    /// <summary>
    /// Rescales the UI whenever the screen height changes, and redoes every camera-dependent
    /// adjustment whenever the camera has moved since the last relayout.
    /// </summary>
    private void LateUpdate() {
        if (_lastScreenHeight != Screen.height) {
            SetScreenScale();
            _lastScreenHeight = Screen.height;
            SetDefaultLabelScale();
            UpdateDSOParticles();
            AdjustDSOLabels();
        }

        var currentPos = cameraComp.transform.position;
        if (currentPos != _lastWorldCameraPos) {
            AdjustNearFarClipPlane();
            AdjustPanSensitivity();
            // Star sizes are updated before AdjustDSOLabels, which reads each DSO's ParticleSize
            // to place the label pivots.
            AdjustStarScales();
            AdjustAlphas();
            AdjustOtherScales();
            AdjustDSOLabels();
            AdjustConstLabels();
            UpdateFovAndDistLabels();
            // Stored last, so a change made during this frame is detected next frame.
            _lastWorldCameraPos = currentPos;
        }
 	}

    /// <summary>
    /// Instantiates the canvas and caches its controls through CanvasScript. NightVisionChanged
    /// calls it again after destroying the old canvas, so every cached UI reference is refreshed
    /// here.
    /// </summary>
    private void LoadCanvas() {
        _canvas = Instantiate(canvasPrefab);

        SetScreenScale();

        // Controls
        var canvasScript = _canvas.GetComponent<CanvasScript>();
        _toolbar = canvasScript.toolbar;
        _zoomInBtn = canvasScript.zoomInBtn;
        _zoomOutBtn = canvasScript.zoomOutBtn;
        _galaxyBtn = canvasScript.galaxyBtn;
        _skyBtn = canvasScript.skyBtn;
        _galaxyBtnImage = canvasScript.galaxyBtnImage;
        _skyBtnImage = canvasScript.skyBtnImage;
        _distanceLabel = canvasScript.distanceLabel;
        _fovLabel = canvasScript.fovLabel;
        _quickInfoLabel = canvasScript.quickInfoLabel;
        _fpsLabel = canvasScript.fpsLabel;
        _skyViewPanel = canvasScript.skyViewPanel;
        _skyViewScript = _skyViewPanel.GetComponent<SkyViewScript>();

        Utility.SetTextAlpha(_distanceLabel, 1);
        Utility.SetTextAlpha(_fovLabel, 1);
        Utility.SetTextAlpha(_fpsLabel, 1);
        // Quick info starts hidden while the distance, FOV and FPS labels are shown.
        Utility.SetTextAlpha(_quickInfoLabel, 0);

        // Adjust for iPhoneX etc. safe zone
        var trect = _toolbar.GetComponent<RectTransform>();
        // On iPhone the toolbar grows by the bottom inset, and the sky view panel is moved up and
        // shrunk by the same amount.
        if (Application.platform == RuntimePlatform.IPhonePlayer) {
			var bottomInset = BottomSafeInset() * Utility.PixelScale();
			var sd = trect.sizeDelta;
			sd.y += bottomInset;
			trect.sizeDelta = sd;

			var trect2 = _skyViewPanel.GetComponent<RectTransform>();
			var ap = trect2.anchoredPosition;
			ap.y += bottomInset;
			trect2.anchoredPosition = ap;

			sd = trect2.sizeDelta;
			sd.y -= bottomInset;
			trect2.sizeDelta = sd;
		}
        // Read by PushModal to keep panels above the toolbar.
        _toolbarHeight = trect.sizeDelta.y;
		
        _skyViewPanel.SetActive(false);
        ShowFPSChanged();

        _canvas.SetActive(true);
    }

	private void LookAtTarget() {
		// Moves the aim constraint's first source to the target, so the camera's aim follows it.
		// Source 0 must be configured on the camera.
		_cameraAimConstraint.GetSource(0).sourceTransform.position = targetObj.transform.position;
	}

	public void MenuClicked() {
        if (HideModal(true))
            return;
        
		var menuPanel = Instantiate(menuPanelPrefab);
		PushModal(menuPanel);
	}

    private bool MouseDragged() 
    {
        var mp = Input.mousePosition;
        var dx = mp.x - _initialDownPosition.x;
        var dy = mp.y - _initialDownPosition.y;
        // Compares the squared distance against 10, so moving more than about 3.16 pixels from the
        // press point counts as a drag.
        return (dx * dx + dy * dy) > 10;
    }

    /// <summary>
    /// True when the camera's up vector has no z component, as happens when viewing straight down a
    /// pole. There the position's theta is undefined, so theta comes from the up vector instead.
    /// WebGL allows a 1e-6 tolerance rather than exact zero.
    /// </summary>
    private bool NeedThetaFromCamera() {
        return Application.platform == RuntimePlatform.WebGLPlayer
            ? Math.Abs(cameraComp.transform.up.z) < 0.000001
            : cameraComp.transform.up.z == 0;
    }

    /// <summary>
    /// Turning night vision on colorizes the existing canvas and overlays in place. Turning it off
    /// destroys each existing object and calls its handler, which recreates it from the prefab with
    /// its original colors when the settings still ask for it.
    /// </summary>
    private void NightVisionChanged()
    {
        if (!_showingNightVision)
        {
            Utility.ColorizeForNightVision(_canvas);
            Utility.ColorizeForNightVision(_galacticAxesObj);
            Utility.ColorizeForNightVision(_spiralArmLabelsObj);
            Utility.ColorizeForNightVision(_constellationSectorsObj);
            Utility.ColorizeForNightVision(_thinDiskObj);
            Utility.ColorizeForNightVision(_thickDiskObj);
            Utility.ColorizeForNightVision(_galacticBulgeObj);
            Utility.ColorizeForNightVision(_stellarHaloObj);
            Utility.ColorizeForNightVision(_darkMatterHaloObj);
            if (!settingsMgr.values.showingSkyView) {
                Utility.ColorizeForNightVision(_skyViewPanel);
            }
            if (!_fpsLabel.gameObject.activeSelf) {
                Utility.ColorizeForNightVision(_fpsLabel.gameObject);
            }

            if (SkyViewWantsUpdate) {
                _skyViewScript.Layout ();
            }
        }
        else {
            if (_canvas != null)
            {
				// The sky view is told to prepare before its canvas is destroyed and reloaded.
				_skyViewScript.PrepareForReload ();
                Destroy(_canvas);
                LoadCanvas();
            }
			// Re-applies the button colors and sky-view state on the newly loaded canvas.
			SkyViewVisibilityChanged ();

			if (_galacticAxesObj != null)
            {
                Destroy(_galacticAxesObj);
                _galacticAxesObj = null;
                ShowAxesChanged();
            }
            if (_spiralArmLabelsObj != null)
            {
				Destroy(_spiralArmLabelsObj);
                _spiralArmLabelsObj = null;
				LabelArmsChanged ();
			}
			if (_constellationSectorsObj != null)
            {
				Destroy(_constellationSectorsObj);
                _constellationSectorsObj = null;
                ShowConstellationSectorsChanged();
			}
            if (_thinDiskObj != null)
            {
				Destroy(_thinDiskObj);
                _thinDiskObj = null;
				ShowThinDiskChanged ();
			}
            if (_thickDiskObj != null)
            {
				Destroy(_thickDiskObj);
                _thickDiskObj = null;
				ShowThickDiskChanged ();
			}
            if (_galacticBulgeObj != null)
            {
				Destroy(_galacticBulgeObj);
                _galacticBulgeObj = null;
				ShowGalacticBulgeChanged ();
			}
            if (_stellarHaloObj != null)
            {
				Destroy(_stellarHaloObj);
                _stellarHaloObj = null;
				ShowStellarHaloChanged ();
			}
            if (_darkMatterHaloObj != null)
            {
				Destroy(_darkMatterHaloObj);
                _darkMatterHaloObj = null;
				ShowDarkMatterHaloChanged ();
			}
        }
        // Recorded last, so the next call sees the state this call just applied.
        _showingNightVision = Utility.NightVision;
    }

	public void NightVisionClicked() {
		// Closes all panels, flips the flag, sets the theme colors for the next Update, and then
		// rebuilds or colorizes the scene objects.
		PopModalTo(null);
		Utility.NightVision = !Utility.NightVision;
        SetColorsForTheme();
		NightVisionChanged ();
	}

    private void OnApplicationQuit() {
        if (settingsMgr != null) {
            settingsMgr.WriteToDefaults();
        }
    }

    private void OnApplicationFocus(bool hasFocus) {
        // Losing focus saves the settings and drops to 2 frames per second. Regaining focus
        // restores 60.
        if (!hasFocus) {
            settingsMgr.WriteToDefaults();
            Application.targetFrameRate = 2;
        } else {
            Application.targetFrameRate = 60;
        }
    }

    public void OnOpenWithUrl(string url) {
        // Only file URLs are handled. The scheme is stripped and percent escapes are decoded, so
        // "%20" becomes a space before the path is read.
        if (url.StartsWith("file://")) {
            var path = url.Replace("file://", "");
            path = Uri.UnescapeDataString(path);
            settingsMgr.ReadFromFile(path);
        }
    }

    /// <summary>
    /// Keeps the camera's distance and azimuth relative to the target but moves it into the
    /// galactic plane (phi = π/2), animating there over one second.
    /// </summary>
    public void OrientToEdge()
    {
        var cpGXY = Utility.ConvertPosition(cameraComp.transform.position, _universeObj, targetObj);
        var (r, theta, _) = Utility.ConvertToSpherical(cpGXY.x, cpGXY.y, cpGXY.z);

        // If camera up is not x,y we need to compute another way
        if (NeedThetaFromCamera()) {
            theta = ThetaFromCameraUp ();
            if (cpGXY.z <= 0)
                theta = FlipTheta (theta);
        }

        var (x2, y2, z2) = Utility.ConvertToCartesian(r, theta, HALF_PI);
        cpGXY = new Vector3(x2, y2, z2);
        cpGXY = Utility.ConvertPosition(cpGXY, targetObj, _universeObj);
        _animation = new MoveToAnimation(this, 1, cpGXY);
    }

    /// <summary>
    /// Moves the camera over the nearer pole at its current distance from the target and sets the
    /// up vector from theta, so the view keeps its heading as it turns face-on.
    /// </summary>
    public void OrientToFace()
    {
        var cpGXY = Utility.ConvertPosition(cameraComp.transform.position, _universeObj, targetObj);
        var (r, theta, _) = Utility.ConvertToSpherical(cpGXY.x, cpGXY.y, cpGXY.z);

        // If camera up is not x,y we need to compute another way
        if (NeedThetaFromCamera()) {
            theta = ThetaFromCameraUp ();
            if (cpGXY.z <= 0)
                theta = FlipTheta (theta);
        }
        // At phi 0 or π only the z coordinate is nonzero, so the waypoint is built from z2 alone.
        var (_, _, z2) = Utility.ConvertToCartesian (r, theta, cpGXY.z > 0 ? 0 : PI);
        var wayPoint1 = new Vector3(0, 0, z2);
        wayPoint1 = Utility.ConvertPosition(wayPoint1, targetObj, _universeObj);
        // Flipped again below the plane so the final up vector points the same way on screen.
        if (cpGXY.z <= 0)
            theta = FlipTheta (theta);
        var wayPoint1Up = new Vector3((float) Math.Cos (theta), (float) Math.Sin(theta), 0);
        _animation = new MoveToAnimation(this, 1, wayPoint1, targetObj.transform.position, wayPoint1Up);
    }

	/// <summary>
	/// Pans by the pointer movement since the last frame. The x delta is negated before it becomes
	/// an azimuth change.
	/// </summary>
	private void PanCamera(Vector3 newPanPosition)
    {
        var deltaX = newPanPosition.x - _lastPanPosition.x;
		var deltaY = newPanPosition.y - _lastPanPosition.y;
		deltaX = -deltaX;

		// horizontal = longitude
        // Save for inertial pan
        if (_animation == null)
		{
			// Averages with weights 4:1 only while no animation runs, so inertia reflects the
			// user's own drag. Example: an average of 10 followed by a zero delta becomes 8.
			_deltaXAvg = (4 * _deltaXAvg + deltaX) / 5;
			_deltaYAvg = (4 * _deltaYAvg + deltaY) / 5;
        }

        PanCameraBy(deltaX, deltaY);
		_lastPanPosition = newPanPosition;
	}

	/// <summary>
	/// Rotates the camera around the target in spherical coordinates, snapping to a pole when phi
	/// is within 0.01 of it. At a pole the camera sits on the axis and the world up vector comes
	/// from theta; elsewhere the world up is -z.
	/// </summary>
	private void PanCameraBy(float deltaX, float deltaY) {
		if (deltaX == 0 && deltaY == 0) return;

        var cpGXY = Utility.ConvertPosition(cameraComp.transform.position, _universeObj, targetObj);
        var (r, theta, phi) = Utility.ConvertToSpherical(cpGXY.x, cpGXY.y, cpGXY.z);

        // Fix phi to snap to the poles when close
        if (phi < 0.01) 
        {
			phi = 0;
		} 
        else if (phi > PI - 0.01) 
        {
			phi = PI;
		}

        // If camera up is not x,y we need to compute another way
        if (NeedThetaFromCamera()) {
            // Only allow pure left-right rotations near the poles
            if (Math.Abs(deltaX) > Math.Abs(deltaY)) {
                deltaY = 0;
            }
            theta = ThetaFromCameraUp ();
            if (cpGXY.z <= 0)
                theta = FlipTheta (theta);
        }

		// Adjust pan amount based on elapsed time (lerp)
		var lerp = (float) Math.Min(1.0, (Utility.CurrentTimeInSeconds () - _lastDownTime) / 1.0);
		if (deltaY != 0)
        {
			// At full sensitivity and full ramp, 200 pixels of drag turn the camera by one radian.
			phi -= lerp * _panSensitivity * deltaY / 200;
			if (phi < 0) 
            {
				phi = 0;
			} 
            else if (phi > PI) 
            {
				phi = PI;
			}
		}

		if (deltaX != 0)
        {
            theta += lerp * _panSensitivity * deltaX / 200;
        }

        if (phi == 0 || phi == PI) {
            // Centered over the poles, so just move straight up or down:
			cpGXY.x = cpGXY.y = 0;
            cameraComp.transform.position = Utility.ConvertPosition(cpGXY, targetObj, _universeObj);
            if (cpGXY.z <= 0)
                theta = FlipTheta (theta);
            var upvect = new Vector3((float) Math.Cos (theta), (float) Math.Sin (theta), 0);
            SetAimConstraintWorldUp(upvect);
        }
        else {
			var (x, y, z) = Utility.ConvertToCartesian(r, theta, phi);

			cpGXY = new Vector3(x, y, z);
            cameraComp.transform.position = Utility.ConvertPosition(cpGXY, targetObj, _universeObj);
            SetAimConstraintWorldUp(Vector3.back);
        }

        InvalidateLastCameraPosition();
    }

    public Vector3 ParticlePositionFor(DSO dso)
    {
        var (x, y, z) = Utility.Xyz(dso);
		// Catalog coordinates times SCENE_SCALE give the world position, also used for labels and
		// hit tests.
		return new Vector3(x, y, z) * SCENE_SCALE;
	}

	/// <summary>
	/// Returns a flat width and height for the particle. With scaling on, stars grow with camera
	/// distance and are weighted by apparent magnitude, while other types get fixed multipliers.
	/// Every object is then scaled by the screen's physical height.
	/// </summary>
	public Vector3 ParticleSizeFor(DSO dso) {
        float scale = 1;
        var dist = Vector3.Distance(cameraComp.gameObject.transform.position, ParticlePositionFor(dso)) / SCENE_SCALE;
        // Only lowers _nearestObject and never resets it.
        if (dist < _nearestObject) {
			_nearestObject = dist;
		}

        if (settingsMgr.values.scaleDSOs) {
            switch (dso.Type) {
                case (int)Database.ObjectTypes.Star:
                    scale = DEFAULT_SUN_SCALE * dist / DEFAULT_CAMERA_DISTANCE;
                    // Bright stars need a bit more space to be centered
                    var newScale = Utility.LinearFunction((float) (dso.AbsoluteMag + 5 * (Math.Log10(dist / LIGHT_YEARS_PER_PARSEC) - 1)), -1, 1.2f, 6, 0.1f);
                    scale *= newScale;
                    break;
                case (int)Database.ObjectTypes.OBAssociation:
                    scale *= 1;
                    break;
                case (int)Database.ObjectTypes.OpenCluster:
                    scale *= 2;
                    break;
                case (int)Database.ObjectTypes.DiffuseNebula:
                    scale *= 1;
                    break;
                case (int)Database.ObjectTypes.PlanetaryNebula:
                    scale *= 25;
                    break;
                case (int)Database.ObjectTypes.GlobularCluster:
                    scale *= 7;
                    break;
                case (int)Database.ObjectTypes.Galaxy:
                    scale *= 1;
                    break;
                default:
                    scale *= 1;
                    break;
            }
        }
        else {
            scale *= 1; // Keep all objects the same predetermined sizes
        }

		// Screen height in inches: 1 inch gives 2.5 and 6 inches gives 1. A 3.5-inch-tall screen
		// gives 1.75, so small screens get larger particles.
		var extraScale = Utility.LinearFunction(1.0f * Screen.height / Screen.dpi, 1, 2.5f, 6, 1);
        scale *= extraScale;

        scale *= SCENE_SCALE;
        // Depth is 0 because the particles are flat quads.
        return new Vector3((float) dso.TrueWidth * scale, (float) dso.TrueHeight * scale, 0);
    }

	/// <summary>
	/// Panels are deactivated, not destroyed, which lets the search panel be reused.
	/// </summary>
	public void PopModal() {
		GameObject panel = _modalWindowStack.Pop();
		panel.SetActive(false);
	}

	/// <summary>
	/// Pops panels down to and including the given one. Passing null, or a panel that is not on the
	/// stack, pops every panel.
	/// </summary>
	public void PopModalTo(GameObject panel) {
		// "to null" == all of them
		if (_modalWindowStack.Count > 0) {
			GameObject poppedPanel;
			do {
				poppedPanel = _modalWindowStack.Pop();
				poppedPanel.SetActive(false);
			}
			while (_modalWindowStack.Count > 0 && panel != poppedPanel) ; //stop when we've hit the one we want
		}
	}

	/// <summary>
	/// The first panel is moved to at least 15 units above the toolbar and has its height limited
	/// to fit the screen. Each stacked panel copies the current top's position and size so it
	/// covers it exactly. Panels are parented to the canvas and colorized for night vision.
	/// </summary>
	public void PushModal(GameObject panel) {
		// Always push the first one
		var pRectTransform = panel.GetComponent<RectTransform>();
		var sizeDelta = new Vector2(pRectTransform.sizeDelta.x, pRectTransform.sizeDelta.y);
		pRectTransform.sizeDelta = sizeDelta;
		if (_modalWindowStack.Count == 0) {
			var anchoredPosition = pRectTransform.anchoredPosition;
			if (anchoredPosition.y < _toolbarHeight + 15) {
				anchoredPosition.y = _toolbarHeight + 15;
				pRectTransform.anchoredPosition = anchoredPosition;
            }
			// Height limit in canvas units. With a 1500-pixel screen, a scale of 1 and y = 100,
			// the panel may be at most 1380 tall.
			var hmax = ((Screen.height - 20) / _screenScale) - anchoredPosition.y;
			if (pRectTransform.rect.height > hmax) {
				var newSize = pRectTransform.sizeDelta;
				newSize.y = hmax;
				pRectTransform.sizeDelta = newSize;
			}

            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                var leftInset = LeftSafeInset() * _screenScale;
                if (pRectTransform.anchorMin.x == 0 && anchoredPosition.x < leftInset) {
                    anchoredPosition.x = leftInset;
					pRectTransform.anchoredPosition = anchoredPosition;
                }
            }
		}
        else
        {
            var currentRectTransform = _modalWindowStack.Peek().GetComponent<RectTransform>();
			pRectTransform.anchoredPosition = currentRectTransform.anchoredPosition;
			pRectTransform.sizeDelta = currentRectTransform.sizeDelta;
        }

        // worldPositionStays is false, so the panel keeps the anchored layout set above.
        panel.transform.SetParent(instance._canvas.transform, false);
        panel.transform.SetAsLastSibling();

		if (Utility.NightVision) {
			Utility.ColorizeForNightVision(panel);
		}

		_modalWindowStack.Push(panel);
	}

	/// <summary>
	/// Hides every visible object of the given types, then rebuilds the particles and labels once.
	/// </summary>
	public void RemoveAllDSOsOfType(int[] typesToRemove)
    {
        foreach (var dso in Database.DeepSkyObjects) {
            if (dso.Visible) {
                if (typesToRemove.Contains(dso.Type)) {
                    RemoveDSO(dso);
                }
            }
        }
		UpdateAfterAddOrRemove();
	}

	/// <summary>
	/// Removes every label and manual flag without rebuilding. A later UpdateDSOLabels can recreate
	/// labels that pass the magnitude limits or belong to the selection.
	/// </summary>
	public void RemoveAllLabels() {
		foreach (var dso in Database.DeepSkyObjects) {
			if (dso.GVLabelTransform != null) {
				Destroy (dso.GVLabelTransform.gameObject);
				dso.GVLabelTransform = null;
				dso.GVLabelTextComp = null;
			}
			dso.ManuallyLabeled = false;
		}
	}

	/// <summary>
	/// Only clears flags and the label. Callers must call UpdateAfterAddOrRemove for the particle
	/// to disappear.
	/// </summary>
	public void RemoveDSO(DSO dso) {
		if (dso.Visible) {
			dso.Visible = false;
            dso.ManuallyLabeled = false;
			if (dso.GVLabelTransform != null) {
				Destroy (dso.GVLabelTransform.gameObject);
				dso.GVLabelTransform = null;
				dso.GVLabelTextComp = null;
			}
		}
	}

	public void RemoveDSOs(List<DSO> dsos) {
        foreach (var dso in dsos)
        {
			RemoveDSO (dso);
        }
        UpdateAfterAddOrRemove();
    }

	public void ReplaceDSOs(List<DSO> dsos) {
		RemoveAllDSOsOfType (DSO.AllTypes);
		ShowDSOs (dsos);
	}

	public void ResetOrientation() {
        // Animates the camera to -DEFAULT_CAMERA_DISTANCE on z, the target to the origin and the
        // up vector to +y over one second.
        _animation = new MoveToAnimation(this, 1, new Vector3(0, 0, -DEFAULT_CAMERA_DISTANCE), Vector3.zero, Vector3.up);
    }

    public void ScaleDeepSkyObjectsChanged()
    {
        for (var i = 0; i < NUM_DSO_PARTICLE_SYSTEMS; ++i) {
			// Scaling on restores each renderer's inspector minimum size; scaling off sets it to
			// 0, so particles keep their computed sizes.
			var minSize = settingsMgr.values.scaleDSOs ? _particleSystemMinSizes [i] : 0;
			var go = _particleSystems[i].gameObject;
            var renderer = go.GetComponent<ParticleSystemRenderer>();
            renderer.minParticleSize = minSize;
		}
		UpdateDSOParticles ();
		InvalidateLastCameraPosition ();
    }

    private void ScrollIfNeeded()
    {
        if (HasModalPanels) return;

        var scroll = Input.GetAxis("Mouse ScrollWheel");
        if (scroll != 0 && !EventSystem.current.IsPointerOverGameObject())
        {
            // Each scroll step zooms by 5%. Zooming in multiplies the distance by 0.95 and zooming
            // out by 1/0.95 ≈ 1.0526, so one step each way cancels exactly.
            ZoomBy(scroll > 0 ? 0.95f : 1.0f / 0.95f);
        }
    }

    public void SearchClicked() {
		if (HideModal(true))
			return;

		// One search panel is created lazily and reused, keeping its state between openings.
		if (_searchPanel == null) {
			_searchPanel = Instantiate(searchPanelPrefab);
		}
		_searchPanel.SetActive(true);
		PushModal(_searchPanel);
	}

	public void SelectDSOWithName(string dsoName) {
		var results = Search.FindObjectsByName (new[] { dsoName });
		// How can this not be true??:
		if (results.Count == 1) {
			ShowDSOs (results);
			LabelDSO (results [0], true);
			SelectDSO (results [0]);
		}
	}

	/// <summary>
	/// Restores the previous selection by hiding it again if it was hidden before, recoloring its
	/// label, and removing the label if the limits would not show it. Then it forces the new
	/// selection visible with a selection-colored label and rebuilds the particles.
	/// </summary>
	public void SelectDSO(DSO newSelectedDSO) {
		if (_selectedDSO != null) {
			var isSun = _selectedDSO.Equals(Database.sunDSO);
			if (!isSun && !_selectedDSOWasVisible) {
				_selectedDSO.Visible = false;
			}
			// Restore unselected color
			if (_selectedDSO.GVLabelTransform != null) {
				SetLabelColor(_selectedDSO, isSun ? _sunColor : _unselectedDSOColor);
				if (!isSun)
                {
					float displayThreshold;
					bool neverThreshold;
                    if (_selectedDSO.Type == (int)Database.ObjectTypes.Star)
                    {
						// Stars are labelled below the bright-star limit when that option is on,
						// otherwise below -2. Other objects use the deep-sky limit, or 0. A limit
						// of exactly 6 for stars, or 20 for other objects, keeps every label
						// regardless of magnitude.
						displayThreshold = settingsMgr.values.labelBrightStars ? settingsMgr.values.labelBrightStarsLimit : -2;
                        neverThreshold = displayThreshold == 6;
                    }
                    else
                    {
						displayThreshold = settingsMgr.values.labelDeepSky ? settingsMgr.values.labelDeepSkyLimit : 0;
                        neverThreshold = displayThreshold == 20; // "Never"
                    }

					if (!isSun && (!_selectedDSOWasVisible || !(_selectedDSO.Magnitude < displayThreshold || neverThreshold))) {
						Destroy (_selectedDSO.GVLabelTransform.gameObject);
						_selectedDSO.GVLabelTransform = null;
						_selectedDSO.GVLabelTextComp = null;
					}
				}
			}
		}
		_selectedDSO = newSelectedDSO;
		if (_selectedDSO != null) {
			// Recorded before forcing visibility, so the next selection change can restore it.
			_selectedDSOWasVisible = _selectedDSO.Visible;
			_selectedDSO.Visible = true;
			if (_selectedDSO.GVLabelTransform == null) {
				CreateLabelForDSO (_selectedDSO);
			}
			// Set Alt label color on selected object
			SetLabelColor(_selectedDSO, _selectedDSOColor);
		}

		// Also cause the galaxy view to be redone (to get the color changes and remove old labels)
		UpdateDSOParticles ();

		if (SkyViewWantsUpdate) {
			_skyViewScript.UpdateSelectedObject ();
		}
	}

	public void SetAimConstraintWorldUp(Vector3 vector) {
		_cameraAimConstraint.worldUpVector = vector;
	}

    /// <summary>
    /// Only sets the colors and raises _needColorUpdate. The scene is recolored on the next Update
    /// by AdjustColorsIfNeeded.
    /// </summary>
    public void SetColorsForTheme() {
        var nv = Utility.NightVision;
        _unselectedDSOColor = nv ? new Color(0.75f, 0, 0) : new Color(0.75f, 0.75f, 0);
        _selectedDSOColor = nv ? new Color(0.9f, 0, 0) : Color.green;
        _sunColor = nv ? new Color(0.75f, 0, 0) : new Color(1, 0.8f, 0);
        _needColorUpdate = true;
    }

    private void SetDefaultLabelScale() {
        var scale = 1.0f * Screen.height / Screen.dpi;
        // Maps screen height in inches from 3000 at 1 inch to 1100 at 6 inches. A 3.5-inch-tall
        // screen gives 2050.
        defaultLabelScale = Utility.LinearFunction (scale, 1, 3000, 6, 1100);
    }

    private void SetLabelColor(DSO dso, Color labelColor) {
        // The DSO must already have a label, or GVLabelTextComp is null.
        dso.GVLabelTextComp.color = labelColor;
    }

    /// <summary>
    /// Configures the canvas scaler to match height. Small screens use a 1334×750 reference, so
    /// _screenScale is height/750 (a 1500-pixel-tall screen gives 2). Other screens use their own
    /// size as the reference, with a scale of 1.
    /// </summary>
    public void SetScreenScale() {
        var canvasScaler = _canvas.GetComponent<CanvasScaler>();
        canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
        canvasScaler.matchWidthOrHeight = 1;
        if (Utility.IsSmallScreen()) {
            _screenScale = Screen.height / 750.0f;
            canvasScaler.referenceResolution = new Vector2(1334, 750);
        }
        else {
            _screenScale = 1;
            canvasScaler.referenceResolution = new Vector2(Screen.width, Screen.height);
        }
    }

    /// <summary>
    /// Moves the target, re-aims the camera and moves the axes with it. It does nothing while
    /// targetObj is null.
    /// </summary>
    private void SetTargetPosition(Vector3 newTargetPosition) {
        // The Galactic Center
        if (targetObj != null) {
            targetObj.transform.position = newTargetPosition;
            LookAtTarget();
            // The axes also point at the galactic center and should orient themselves:
            if (_galacticAxesObj != null)
            {
                _galacticAxesObj.transform.position = newTargetPosition;
            }
        }
    }

	/// <summary>
	/// Replaces all visible objects with the given list, applies the settings, and optionally
	/// re-aims at the target.
	/// </summary>
	public void Show (List<DSO> dsosToShow, SettingsValues values, bool lookAtTarget) {
		RemoveAllDSOsOfType (DSO.AllTypes);

		ShowDSOs (dsosToShow);
		settingsMgr.Apply (values);

		if (lookAtTarget) {
			LookAtTarget ();
		}
	}

	public void ShowAxesChanged() {
        if (settingsMgr.values.showAxes) {
            if (_galacticAxesObj == null)
            {
                _galacticAxesObj = Instantiate(galacticAxesPrefab);
                // New axes are placed at the target, which SetTargetPosition and MoveToAnimation
                // keep them on.
                _galacticAxesObj.transform.position = targetObj.transform.position;
				Utility.ColorizeForNightVision (_galacticAxesObj);
            }
            _galacticAxesObj.SetActive(true);
        }
        else {
            if (_galacticAxesObj != null)
            {
                _galacticAxesObj.SetActive(false);
                _galacticAxesObj = null;
            }
        }
		InvalidateLastCameraPosition ();
    }

    public void ShowConstellationSectorsChanged()
    {
        if (settingsMgr.values.showConstellationSectors) {
            if (_constellationSectorsObj == null)
            {
                _constellationSectorsObj = Instantiate(constellationSectorsPrefab);
				Utility.ColorizeForNightVision (_constellationSectorsObj);
            }
            _constellationSectorsObj.SetActive(true);
        }
        else {
            if (_constellationSectorsObj != null)
            {
                _constellationSectorsObj.SetActive(false);
                _constellationSectorsObj = null;
            }
        }
		InvalidateLastCameraPosition ();
    }

    public void ShowThinDiskChanged() {
        if (settingsMgr.values.showThinDisk) {
            if (_thinDiskObj == null)
            {
                _thinDiskObj = Instantiate(thinDiskPrefab);
				Utility.ColorizeForNightVision (_thinDiskObj);
            }
            _thinDiskObj.SetActive(true);
        }
        else {
            if (_thinDiskObj != null)
            {
                _thinDiskObj.SetActive(false);
                _thinDiskObj = null;
            }
        }
		InvalidateLastCameraPosition ();
    }

    public void ShowThickDiskChanged() {
        if (settingsMgr.values.showThickDisk) {
            if (_thickDiskObj == null)
            {
                _thickDiskObj = Instantiate(thickDiskPrefab);
				Utility.ColorizeForNightVision (_thickDiskObj);
            }
            _thickDiskObj.SetActive(true);
        }
        else {
            if (_thickDiskObj != null)
            {
                _thickDiskObj.SetActive(false);
                _thickDiskObj = null;
            }
        }
		InvalidateLastCameraPosition ();
    }

    public void ShowGalacticBulgeChanged() {
        if (settingsMgr.values.showGalacticBulge) {
            if (_galacticBulgeObj == null)
            {
				_galacticBulgeObj = Instantiate(galacticBulgePrefab);
				Utility.ColorizeForNightVision (_galacticBulgeObj);
            }
            _galacticBulgeObj.SetActive(true);
			// The bulge particles are hidden while the bulge model is shown, and shown again when
			// it is turned off.
			_bulgeParticleRenderer.enabled = false;
        }
        else {
            if (_galacticBulgeObj != null) 
            {
                _galacticBulgeObj.SetActive(false);
                _galacticBulgeObj = null;
				_bulgeParticleRenderer.enabled = true;
            }
        }
		InvalidateLastCameraPosition ();
    }


    public void ShowStellarHaloChanged() {
        if (settingsMgr.values.showStellarHalo) {
            if (_stellarHaloObj == null)
            {
				_stellarHaloObj = Instantiate(stellarHaloPrefab);
				Utility.ColorizeForNightVision (_stellarHaloObj);
            }
            _stellarHaloObj.SetActive(true);
        }
        else {
            if (_stellarHaloObj != null) {
                _stellarHaloObj.SetActive(false);
                _stellarHaloObj = null;
            }
        }
		InvalidateLastCameraPosition ();
    }

    public void ShowDarkMatterHaloChanged() {
        if (settingsMgr.values.showDarkMatterHalo) {
            if (_darkMatterHaloObj == null)
            {
                _darkMatterHaloObj = Instantiate(darkMatterHaloPrefab);
				Utility.ColorizeForNightVision (_darkMatterHaloObj);
            }
            _darkMatterHaloObj.SetActive(true);
        }
        else {
            if (_darkMatterHaloObj != null) {
                _darkMatterHaloObj.SetActive(false);
                _darkMatterHaloObj = null;
            }
        }
		InvalidateLastCameraPosition ();
    }

    public void ShowDSO(DSO dso) {
        // Only sets the flag. ShowDSOs or UpdateAfterAddOrRemove must rebuild the particles
        // afterwards.
        if (!dso.Visible) 
        {
            dso.Visible = true;
        }
    }

    public void ShowDSOs(List<DSO> dsoList) {
        foreach (var dso in dsoList) 
        {
            ShowDSO(dso);
        }
        UpdateAfterAddOrRemove();
    }

	public void ShowFPSChanged() {
		// Reads a PlayerPrefs flag, so any value above 0 shows the FPS label.
		var fps = PlayerPrefs.GetInt("ShowFPS", 0) > 0;
		_fpsLabel.gameObject.SetActive(fps);
	}

    /// <summary>
    /// Sets the quick-info text and restarts the fade. If a fade was already running, true is
    /// passed so the new one shows the text immediately instead of fading in again.
    /// </summary>
    private void ShowQuickInfo() {
        if (_quickInfoCoroutine != null)
        {
            StopCoroutine(_quickInfoCoroutine);
        }
        
        string info = "";
        if (_selectedDSO != null)
        {
            info = _selectedDSO.DisplayName + ": " + _selectedDSO.DetailText;
        }
        else {
            info = "Milky Way Galaxy";
        }

        _quickInfoLabel.text = info;
		_quickInfoCoroutine = StartCoroutine("ShowQuickInfoFadeIn", _quickInfoCoroutine != null);
    }

    /// <summary>
    /// Fades quick info in while the distance, FOV and FPS labels fade out over 0.5 seconds, holds
    /// for 2 seconds, fades back over 0.5 seconds, then sets the final alphas exactly and clears
    /// the coroutine handle.
    /// </summary>
    IEnumerator ShowQuickInfoFadeIn(bool restart) {
		const float fadeTime = 0.50f;  // 1/2 sec

		if (restart) {
			Utility.SetTextAlpha(_quickInfoLabel, 1);
			Utility.SetTextAlpha(_distanceLabel, 0);
			Utility.SetTextAlpha(_fovLabel, 0);
			Utility.SetTextAlpha(_fpsLabel, 0);
		}
        else {
			// Switch to quickinfo
			for (float et = 0; et <= fadeTime; et += Time.deltaTime) {
				float alpha = et / fadeTime;
				Utility.SetTextAlpha(_quickInfoLabel, alpha);
				Utility.SetTextAlpha(_distanceLabel, 1 - alpha);
				Utility.SetTextAlpha(_fovLabel, 1 - alpha);
				Utility.SetTextAlpha(_fpsLabel, 1 - alpha);
				yield return null;
			}
		}

		// Stay there for a bit
		for (float et = 0; et <= 2.0; et += Time.deltaTime) {
			yield return null;
		}

        // Switch back to normal
        for (float et = 0; et <= fadeTime; et += Time.deltaTime) {
            float alpha = et / fadeTime;
            Utility.SetTextAlpha(_quickInfoLabel, 1 - alpha);
            Utility.SetTextAlpha(_distanceLabel, alpha);
            Utility.SetTextAlpha(_fovLabel, alpha);
            Utility.SetTextAlpha(_fpsLabel, alpha);
            yield return null;
        }

        Utility.SetTextAlpha(_quickInfoLabel, 0);
        Utility.SetTextAlpha(_distanceLabel, 1);
        Utility.SetTextAlpha(_fovLabel, 1);
        Utility.SetTextAlpha(_fpsLabel, 1);

        _quickInfoCoroutine = null;
    }

	private void ShowQuickStart() {
		// The flag is set before showing, so the quick start appears once. The help panel is then
		// told to open on its "quick-start" link.
		Utility.QuickStartShown = true;
		HelpClicked();
		var hs = _modalWindowStack.Peek().GetComponent<HelpScript>();
		if (hs != null) {
			hs.initialLinkID = "quick-start";
		}
	}

	private void ShowWhatsNew() {
		HelpClicked();
		var hs = _modalWindowStack.Peek().GetComponent<HelpScript>();
		if (hs != null) {
			hs.initialLinkID = "whats-new";
		}
	}

	/// <summary>
	/// Colors the galaxy and sky buttons so the active view's button uses the light color, tints
	/// both for night vision, and shows or hides the sky view.
	/// </summary>
	public void SkyViewVisibilityChanged() {
		var lightActiveColor = new Color(0.8117647f, 0.8117647f, 0.3882353f);
		var darkActiveColor = new Color(0.5372549f, 0.5372549f, 0.38039216f);
		var sv = settingsMgr.values.showingSkyView;
		if (Utility.NightVision) {
			lightActiveColor = Utility.NightVisionColor (lightActiveColor);
			darkActiveColor = Utility.NightVisionColor (darkActiveColor);
		}
		_galaxyBtnImage.color = sv ? darkActiveColor : lightActiveColor;
		_skyBtnImage.color = sv ? lightActiveColor : darkActiveColor;
		_skyViewScript.SetViewActive (sv);
	}

    /// <summary>
    /// Builds the scene in a fixed order. The database and sun label come first, then the canvas,
    /// theme colors, cached renderers and base colors, frame objects, particle arrays and settings.
    /// Settings come last because their handlers touch the renderers and arrays.
    /// </summary>
    private void Start()
    {
        // vSync is turned off, so targetFrameRate alone sets the pace.
        QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 60;
        Physics.queriesHitBackfaces = true;
        SetDefaultLabelScale();
		instance = this;
        Database.ReadData();
        (Database.sunDSO.GVLabelTransform, Database.sunDSO.GVLabelTextComp) = CreateLabel(sunObj.transform.position, "Sun", 20, FontStyles.Normal);
        LoadCanvas();
		SetColorsForTheme();

		_cameraAimConstraint = cameraComp.GetComponent<AimConstraint>();
		_galaxyRenderer = galaxyObj.GetComponent<Renderer>();
		_bulgeParticleRenderer = bulgeParticleSystem.GetComponent<Renderer>();
		_thinDiskParticleRenderer = thinDiskParticleSystem.GetComponent<Renderer>();
		_dustParticleRenderer = dustParticleSystem.GetComponent<Renderer>();
		// Base colors are captured from the materials before any theme change, so later tints and
		// fades always start from them.
		_bulgeParticleColor = _bulgeParticleRenderer.material.color;
		_thinDiskParticleColor = _thinDiskParticleRenderer.material.color;
		_dustParticleColor = _dustParticleRenderer.material.color;

		// An empty object at the origin that serves as the world frame for
		// Utility.ConvertPosition.
		_universeObj = new GameObject ();
		targetObj = new GameObject ();
		SetTargetPosition(galaxyObj.transform.position);

		// Particle systems
        _particleSystems = new[]
        {
            starParticleSystem,
            obAssocParticleSystem,
            ocParticleSystem,
            dnEParticleSystem,
            dnRParticleSystem,
            dnERParticleSystem,
            pnParticleSystem,
            gcParticleSystem,
            glxParticleSystem
        };
        _particleSystemMinSizes = new float[NUM_DSO_PARTICLE_SYSTEMS];
        for (var i = 0; i < NUM_DSO_PARTICLE_SYSTEMS; ++i) {
            var renderer = _particleSystems[i].gameObject.GetComponent<ParticleSystemRenderer>();
            _particleSystemMinSizes [i] = renderer.minParticleSize;
        }

		// Particle Textures
        _dsoTextures = new[]
        {
            starTexture,
            obAssocTexture,
            ocTexture,
            dnETexture,
            dnRTexture,
            dnERTexture,
            pnTexture,
            gcTexture,
            glxTexture
        };

        _dsoTextures_Night = new[]
        {
            starTexture_Night,
            obAssocTexture_Night,
            ocTexture_Night,
            dnETexture_Night,
            dnRTexture_Night,
            dnERTexture_Night,
            pnTexture_Night,
            gcTexture_Night,
            glxTexture_Night
        };

		settingsMgr = new SettingsMgr();
        // If we have data view packet URL, open that.
        // Otherwise default initial view
        // Otherwise restore our saved view
		var urlDownload = false;
        if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            urlDownload = CheckForURLDownload();
        }
        // With no URL and no saved defaults, the first-run view shows all globular clusters,
        // selects M 13, and animates the camera to the default distance along -y.
        if (!urlDownload && !settingsMgr.ReadFromDefaults()) {
			settingsMgr.values.preferCommonNames = false;

			var sp = new SearchParameters();
			sp.objectTypes = new [] { (int)Database.ObjectTypes.GlobularCluster };
			var dsos = Search.DoSearch(sp);
			ShowDSOs(dsos);
			foreach (var dso in dsos) {
				// Select M 13
				if (dso.NameComps.Contains("M 13"))
					SelectDSO(dso);
			}

			var newCameraPosition = new Vector3 (0, -DEFAULT_CAMERA_DISTANCE, -5);
			_animation = new MoveToAnimation (this, 1, newCameraPosition);
		}

		if (Utility.NightVision)
            NightVisionChanged();

        // On iPhone and macOS, existing older settings show "What's new" after one second.
        // Otherwise the quick start shows once, after 3 seconds on Windows Store builds and 1.5
        // seconds elsewhere.
        if ((Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
            && Utility.HasOldSettings())
        {
			Invoke ("ShowWhatsNew", 1f);
        }
        else if (!Utility.QuickStartShown)
        {
            var delay = Application.platform == RuntimePlatform.WSAPlayerX64
                || Application.platform == RuntimePlatform.WSAPlayerX86 ? 3.0f : 1.5f;
            Invoke("ShowQuickStart", delay);
        }

		if (Application.platform != RuntimePlatform.WebGLPlayer) {
			CheckForAnnouncement ();
		}
	}

	/// <summary>
	/// Starts a held zoom at a rate of 2, so the distance halves or doubles every second until
	/// StopZoom.
	/// </summary>
	private void StartZoom(ZoomType zoomValue) {
		ZoomValue = zoomValue;
		_zoomRampDown = false;
		if (zoomValue == ZoomType.ZoomIn) {
			_lastZoomTime = Utility.CurrentTimeInSeconds ();
			_baseZoomPerSec = 2.0f;
		} else if (zoomValue == ZoomType.ZoomOut) {
			_lastZoomTime = Utility.CurrentTimeInSeconds ();
			_baseZoomPerSec = 2.0f;
		}
	}

	private void StopZoom() {
		ZoomValue = ZoomType.None;
	}

	/// <summary>
	/// Azimuth of the camera's up vector in the xy plane, used instead of the position's theta near
	/// the poles.
	/// </summary>
	private float ThetaFromCameraUp() {
		// Arctan of camera up
		var cameraUp = cameraComp.transform.up;
		return (float) Math.Atan2(cameraUp.y, cameraUp.x);
	}

	public void ToggleSkyView(Button button) {
		// The sky view is shown exactly when the pressed button is the sky button.
		settingsMgr.values.showingSkyView = (button == _skyBtn);
		SkyViewVisibilityChanged ();
	}

    // Handle animations and keys
    void Update() {
        UpdateFrameCount();

        AdjustColorsIfNeeded();

        ZoomIfNeeded();
		AnimateIfNeeded(Time.deltaTime);
		ScrollIfNeeded ();

		// Handle keyboard and menus
		HandleKeys ();

		// Handle mouse, touch goo (press==scroll and release)
		if (Input.GetMouseButtonDown (0)) 
        {
			// UI elements capture their own clicks
			if (!IsClickOnGameObject ()) {
				// A click outside an open panel only closes it and is consumed for this frame.
				if (HideModal (false))
					return;

				_initialDownPosition = Input.mousePosition;
				_mouseDown = true;
				_lastDownTime = Utility.CurrentTimeInSeconds ();
				// The averages are reset so inertia after release reflects only this drag.
				_deltaXAvg = _deltaYAvg = 0;
			}
		} 
        else if (Input.GetMouseButton (0)) 
        {
			if (_mouseDown) {
				// Continuing to hold the button
				if (CanDoTouch ()) {
					HandleTouch ();
				} else {
					HandleMouse ();
				}

				// Holding for 0.75 seconds without dragging toggles the label of the object under
				// the pointer. The press ends there, so the release does not also select.
				if (Utility.CurrentTimeInSeconds () - _lastDownTime > 0.75 && !MouseDragged ()) {
					// A long press without dragging toggles the label of the object under the pointer
					HandleHitTest (true);
					InvalidateLastCameraPosition();
					FinishMouseDown();
					return;
				}
			}
		} 
        else if (_mouseDown) { // was mouseDown but not... meaning: mouse up now
			if (!MouseDragged ()) {
				// Cancel inertial pan
				var inAnimation = _animation != null;
				// Any release without a drag stops the running animation, including inertia.
				_animation = null;

				// A release within DOUBLE_CLICK_TIME of the previous one starts a double-click
				// pan. Otherwise the selection hit test waits to see whether a second click
				// follows.
				if (Utility.CurrentTimeInSeconds () - _lastUpTime < DOUBLE_CLICK_TIME) {
					HandleDoubleClick ();
					_waitingForHitTest = false;
                }
                else {
                    _waitingForHitTest = true; // delay in Update() to wait and see if next click will be a double
                }

                // Cancelling animation also cancels first release during that animation
                if (inAnimation) {
                    _waitingForHitTest = false;
                }
            }

            FinishMouseDown();

            // Only reset the last dir if no animation was done which spent dx and dy
            if (_animation == null) {
				_animation = new PanInertiaAnimation (this, _deltaXAvg, _deltaYAvg);
            }
        }
        else if (_waitingForHitTest && Utility.CurrentTimeInSeconds() - _lastUpTime > DOUBLE_CLICK_TIME)
        {
            // Check for hit
            HandleHitTest(false);
            _waitingForHitTest = false;
        }

    }

    /// <summary>
    /// Rebuilds the particles, which also refreshes the labels and sky view.
    /// </summary>
    public void UpdateAfterAddOrRemove() {
        UpdateDSOParticles();
    }

    public void UpdateBrightStarLimit(float value) {
        settingsMgr.values.labelBrightStarsLimit = value;
        UpdateDSOLabels(DSO.StarTypes);
    }

    /// <summary>
    /// Colors constellation labels a light gray (0.9), or its night-vision tint. It does nothing
    /// while those labels are turned off.
    /// </summary>
    private void UpdateConstLabelsColor() {
		if (!settingsMgr.values.showConstellationLabelsGV)
			return;

		var nv = Utility.NightVision;
        const float grayLevel = 0.9f;
        var whiteColor = new Color(grayLevel, grayLevel, grayLevel);
        foreach (var lbl in Database.ConstellationLabels) {
            if (lbl.gvLabelTextComp != null) {
				lbl.gvLabelTextComp.color = nv ? Utility.NightVisionColor(whiteColor) : whiteColor;
			}
		}
	}

	/// <summary>
	/// Recolors every existing DSO label by selection, using the current theme colors.
	/// </summary>
	private void UpdateDSOLabelsColor() {
		foreach (var d in Database.DeepSkyObjects) {
			if (d.GVLabelTextComp != null) {
				d.GVLabelTextComp.color = d == SelectedDSO ? _selectedDSOColor : _unselectedDSOColor;
			}
		}
	}

	public void UpdateDeepSkyLimit(float value) {
		settingsMgr.values.labelDeepSkyLimit = value;
		UpdateDSOLabels (DSO.DeepSkyTypes);
	}

	/// <summary>
	/// Rebuilds all nine particle systems from scratch. Each visible DSO becomes one particle in
	/// its type's system, with randomSeed set to its catalog index. Its position and size are also
	/// cached on the DSO for hit tests and labels. The labels and sky view are refreshed
	/// afterwards.
	/// </summary>
	private void UpdateDSOParticles() {
        var arrays = new List<ParticleSystem.Particle>[NUM_DSO_PARTICLE_SYSTEMS];
        for (var i = 0; i < NUM_DSO_PARTICLE_SYSTEMS; i++) {
            arrays[i] = new List<ParticleSystem.Particle>();
        }

		var dsos = Database.DeepSkyObjects;
        var count = dsos.Count;
		for (var i = 0; i < count; i++) 
		{
			var dso = dsos[i];
            if (!dso.Visible)
                continue;
            
            var position = ParticlePositionFor(dso);
			var size = ParticleSizeFor(dso);

			var particle = new ParticleSystem.Particle
			{
				position = position,
				startSize3D = size,
				randomSeed = (uint)i
			};

			var dsoSystemIndex = Utility.DSOIndex(dso);
            arrays[dsoSystemIndex].Add(particle);

			dso.ParticlePosition = position;
			dso.ParticleSize = size;
		}

        for (var i = 0; i < _particleSystems.Length; i++)
        {
            var ps = _particleSystems[i];
			ps.SetParticles(arrays[i].ToArray());
		}

        UpdateDSOLabels(DSO.AllTypes);

        if (SkyViewWantsUpdate) {
			_skyViewScript.UpdateDSOs ();
		}
	}

    /// <summary>
    /// Shows the distance to the target and the width of the view at that distance, with two
    /// decimals below 10 ly and none above.
    /// </summary>
    private void UpdateFovAndDistLabels() {
        var distToCenter = Utility.DistanceBetweenInLY(cameraComp.gameObject, targetObj);
        if (distToCenter < 10) {
			_distanceLabel.text = $"Dist = {distToCenter:N2} ly";
		} else {
			_distanceLabel.text = $"Dist = {distToCenter:N0} ly";
		}

        // The vertical field of view times the aspect ratio approximates the horizontal angle. At
        // 45° and 16:9 that is 80°, so at 1000 ly the width is 2 × tan(40°) × 1000 ≈ 1678 ly.
        var halfAngleInRads = Coords.ToRadians(cameraComp.fieldOfView * (1f * Screen.width / Screen.height) / 2.0f);
        var distAcross = 2.0 * Math.Tan (halfAngleInRads) * distToCenter;
        if (distAcross < 10) {
			_fovLabel.text = $"FOV = {distAcross:N2} ly";
		} else {
			_fovLabel.text = $"FOV = {distAcross:N0} ly";
		}
	}

    private void UpdateFrameCount()
    {
        _frameCount++;
        _timeSinceFrameCount += Time.deltaTime;
        
        // Every five seconds
        if (_timeSinceFrameCount > 5) {
			_fpsLabel.text = string.Format("FPS: {0}", (_frameCount / _timeSinceFrameCount));
			_timeSinceFrameCount = 0;
			_frameCount = 0;
		}
    }

    /// <summary>
    /// Creates or removes labels for visible objects of the given types; an empty array means all
    /// types. A label is kept when the object is selected, manually labelled, below its magnitude
    /// limit, or its limit is set to the value that keeps every label. Hidden objects are left as
    /// they are.
    /// </summary>
    public void UpdateDSOLabels(int[] types) 
    {
        foreach (var dso in Database.DeepSkyObjects) {
            if (types.Length == 0 || types.Contains(dso.Type))
            { 
    			if (dso.Visible) 
                {
				    float displayThreshold;
				    bool neverThreshold;
					if (dso.Type == (int)Database.ObjectTypes.Star)
                    {
						displayThreshold = settingsMgr.values.labelBrightStars ? settingsMgr.values.labelBrightStarsLimit : -2;
						neverThreshold = displayThreshold == 6;
                    }
                    else
                    {
						displayThreshold = settingsMgr.values.labelDeepSky ? settingsMgr.values.labelDeepSkyLimit : 0;
						neverThreshold = displayThreshold == 20; // "Never"
					}

				    if (dso == SelectedDSO || dso.Magnitude < displayThreshold || neverThreshold ||
                        dso.ManuallyLabeled) 
                    {
                        // Create a label only if magnitude of this object passes the threshold
                        if (dso.GVLabelTransform != null) 
                        {
                            dso.GVLabelTextComp.color = (dso == SelectedDSO ? _selectedDSOColor : _unselectedDSOColor);
                        }
                        else 
                        {
                            CreateLabelForDSO(dso);
                        }
                    }
                    else if (!dso.Equals(_selectedDSO)) 
                    {
                        // Remove the label if it is not the current selected object and
                        // the current magnitude threshold doesn't allow it to be shown
                        DestroyLabelForDSO(dso);
                    } 
                }
            }
        }

        if (SkyViewWantsUpdate) 
        {
            _skyViewScript.UpdateDSOLabels();
        }
        InvalidateLastCameraPosition();
	}

    /// <summary>
    /// Posts the serialized settings under a random 8-digit hexadecimal name. Only connection
    /// errors are logged as errors; any other outcome logs the success message.
    /// </summary>
    IEnumerator UploadSettingsData() 
    {
        var form = new WWWForm();
        form.AddField("name", new Random().Next().ToString("X8"));
        form.AddField("data", settingsMgr.WriteToString());

        var www = UnityWebRequest.Post("https://" + Utility.ServerHost + "/OurGalaxySettings/SettingsUpload.php", form);
        yield return www.SendWebRequest();
        if (www.result == UnityWebRequest.Result.ConnectionError)
            Debug.Log(www.error);
        else
            Debug.Log ("Presumably Uploaded");

        www.Dispose();
    }

    public void ViewsClicked() {
        if (HideModal(true))
            return;
        
        var viewsPanel = Instantiate(viewsPanelPrefab);
		PushModal(viewsPanel);
	}

    /// <summary>
    /// The argument is the new fraction of the distance to the target: 0.5 halves it, and values
    /// above 1 move away because MoveTowards is given a negative step. The result is never closer
    /// than MIN_ZOOM_DISTANCE. At 1000 ly, a factor of 1.0526 moves the camera 52.6 ly away.
    /// </summary>
    private void ZoomBy(float percent) {
        var cameraGXY = cameraComp.transform.position;
        var targetGXY = targetObj.transform.position;
        var deltaGXY = Vector3.Distance(cameraGXY, targetGXY) / SCENE_SCALE;

        var amt = deltaGXY * percent;
        if (amt < MIN_ZOOM_DISTANCE) {
            amt = MIN_ZOOM_DISTANCE;
        }

        var distToMove = deltaGXY - amt;
        Vector3 newCameraPos = Vector3.MoveTowards(cameraGXY, targetGXY, distToMove);
        cameraComp.transform.position = newCameraPos;
    }

	/// <summary>
	/// Zoom buttons drive the sky view while it is showing, and the galaxy camera otherwise.
	/// </summary>
	public void ZoomBtnDown(Button btn) {
		var zoomType = btn == _zoomInBtn ? ZoomType.ZoomIn : ZoomType.ZoomOut;
		if (SkyViewWantsUpdate) {
			_skyViewScript.StartZoom (zoomType);
		} else {
			StartZoom (zoomType);
		}
	}

	public void ZoomBtnUp(Button btn) {
		if (SkyViewWantsUpdate) {
			_skyViewScript.StopZoom ();
		} else {
			StopZoom ();
		}
	}

    /// <summary>
    /// Applies a frame-rate-independent zoom: factor = rate^(seconds since last frame), inverted
    /// when zooming in. At a rate of 2, a 0.1-second frame zooming in multiplies the distance by
    /// about 0.933.
    /// </summary>
    private void ZoomIfNeeded() {
        if (ZoomValue == ZoomType.None)
            return;
        
        var currTime = Utility.CurrentTimeInSeconds ();
        // A zero last time only records the current time, so the first step has a valid interval.
        if (_lastZoomTime <= 0) {
            _lastZoomTime = currTime;
            return;
        }
        float zoomLevel = (float) _baseZoomPerSec;
        if (_zoomRampDown) {
            var rampDownTime = 0.25f;
            // Eases the rate from its base value to 1 over 0.25 seconds. Reaching exactly 1 ends
            // the zoom.
            zoomLevel = Utility.LinearFunction ((float) (Utility.CurrentTimeInSeconds () - _zoomRampDownStart),
                0, zoomLevel, rampDownTime, 1f);
            // If we're at end of ramp down:
            if (zoomLevel == 1) {
                ZoomValue = ZoomType.None;
                ZoomFinished ();
                return;
            }
        }
        var factor = (float) Math.Pow (ZoomValue == ZoomType.ZoomIn ? 1.0 / zoomLevel : zoomLevel, currTime - _lastZoomTime);
        ZoomBy (factor);
        _lastZoomTime = currTime;
    }

    private void ZoomFinished() {

    }

    /// <summary>
    /// Base for camera and target animations. Update returns true when finished, and the base
    /// version does nothing. Subclasses advance elapsedTime themselves.
    /// </summary>
    private class Animation {
        protected readonly OurGalaxy mgr;
        protected readonly float duration;
        protected float elapsedTime;

        protected Animation(OurGalaxy mgr, float duration = 0) {
            this.mgr = mgr;
            this.duration = duration;
        }

        public virtual bool Update(float timeStep) {
            return false;
        }
    }

    /// <summary>
    /// Moves the camera in a straight line over the duration. Optionally it also moves the target
    /// and blends the up vector. Start values are captured on the first Update, so they reflect the
    /// scene when the animation actually begins.
    /// </summary>
    private class MoveToAnimation : Animation {
        private Vector3 _startPos;
        private readonly Vector3 _endPos;
        private Vector3 _startTargetPos;
        private readonly Vector3 _endTargetPos;
        private readonly bool _hasEndTargetPos;
        private Vector3 _startUp;
        private readonly Vector3 _endUp;
        private readonly bool _hasEndUp;

        public MoveToAnimation(OurGalaxy mgr, float duration, Vector3 endPos) : base(mgr, duration) {
            this._endPos = endPos;
        }

        public MoveToAnimation(OurGalaxy mgr, float duration, Vector3 endPos, Vector3 endTargetPos)
            : this(mgr, duration, endPos) {
            this._endTargetPos = endTargetPos;
            this._hasEndTargetPos = true;
        }

        public MoveToAnimation(OurGalaxy mgr, float duration, Vector3 endPos, Vector3 endTargetPos, Vector3 endUp)
            : this(mgr, duration, endPos, endTargetPos) {
            this._endUp = endUp;
            this._hasEndUp = true;
        }

        public override bool Update(float timeStep) {
            base.Update(timeStep);

            if (elapsedTime == 0) {
                var t = mgr.cameraComp.transform;
                _startPos = t.position;
                _startUp = t.up;
                _startTargetPos = mgr.targetObj.transform.position;
            }

            elapsedTime += timeStep;

            // Clamping makes the last step land exactly on the end values, and lets Update report
            // completion by equality.
            if (elapsedTime > duration) {
                elapsedTime = duration;
            }

            var x = _startPos.x + (_endPos.x - _startPos.x) * elapsedTime / duration;
			var y = _startPos.y + (_endPos.y - _startPos.y) * elapsedTime / duration;
			var z = _startPos.z + (_endPos.z - _startPos.z) * elapsedTime / duration;
            mgr.cameraComp.transform.position = new Vector3(x, y, z);

            if (_hasEndTargetPos) {
				var x2 = _startTargetPos.x + (_endTargetPos.x - _startTargetPos.x) * elapsedTime / duration;
				var y2 = _startTargetPos.y + (_endTargetPos.y - _startTargetPos.y) * elapsedTime / duration;
				var z2 = _startTargetPos.z + (_endTargetPos.z - _startTargetPos.z) * elapsedTime / duration;
				mgr.targetObj.transform.position = new Vector3(x2, y2, z2);
				mgr.LookAtTarget();
				// The axes point at the galactic center and should orient themselves with it:
				if (mgr._galacticAxesObj != null)
					mgr._galacticAxesObj.transform.position = mgr.targetObj.transform.position;
			}

            if (_hasEndUp) {
                var x2 = _startUp.x + (_endUp.x - _startUp.x) * elapsedTime / duration;
                var y2 = _startUp.y + (_endUp.y - _startUp.y) * elapsedTime / duration;
                var z2 = _startUp.z + (_endUp.z - _startUp.z) * elapsedTime / duration;

                mgr.SetAimConstraintWorldUp(new Vector3(x2, y2, z2));
			}
			else
			{
				// Without an end up vector, world up is held at -z throughout, as in normal
				// orbiting.
				mgr.SetAimConstraintWorldUp(Vector3.back);
			}

            mgr.InvalidateLastCameraPosition();
            return elapsedTime == duration;
        }
    }

    /// <summary>
    /// Orbits the camera around the target at a fixed angular rate in the direction given by
    /// mgr._panType. Vertical pans stop at the plane or a pole and clear mgr._animation themselves.
    /// From phi 0.3, Up stops at π/2, and a second Up continues on to π.
    /// </summary>
    private class PanAnimation : Animation {
        public PanAnimation(OurGalaxy mgr, float duration) : base(mgr, duration) {
            
        }

        public override bool Update(float timeStep) {
            base.Update(timeStep);

            // 45 degrees per second seems reasonable
            const float degPerSec = 0.75f;
            var pos = Utility.ConvertPosition(mgr.cameraComp.transform.position, mgr._universeObj, mgr.targetObj);
            var (r, theta, phi) = Utility.ConvertToSpherical(pos.x, pos.y, pos.z);

            // If camera up is not x,y we need to compute another way
            if (mgr.NeedThetaFromCamera()) {
                theta = mgr.ThetaFromCameraUp ();
                if (pos.z <= 0)
                    theta = FlipTheta (theta);
            }

            elapsedTime += timeStep;
            if (elapsedTime > duration) {
                elapsedTime = duration;
            }

            if (mgr._panType == PanType.Left || mgr._panType == PanType.Right) {
                // Horizontal pans change only theta. They run until the duration ends or another
                // input replaces the animation.
                theta += timeStep * (mgr._panType == PanType.Left ? -degPerSec : degPerSec);
            } else if (mgr._panType == PanType.Up && phi < HALF_PI) {
                phi += timeStep * degPerSec;
                if (phi > HALF_PI) {
                    phi = HALF_PI;
                    mgr._animation = null;
                }
			} else if (mgr._panType == PanType.Up && phi >= HALF_PI) {
				phi += timeStep * degPerSec;
				if (phi > PI) {
					phi = PI;
					mgr._animation = null;
				}
			} else if (mgr._panType == PanType.Down && phi > HALF_PI) {
				phi -= timeStep * degPerSec;
				if (phi < HALF_PI) {
					phi = HALF_PI;
					mgr._animation = null;
				}
			} else if (mgr._panType == PanType.Down && phi <= HALF_PI) {
				phi -= timeStep * degPerSec;
				if (phi < 0) {
					phi = 0;
					mgr._animation = null;
				}
			}

            // Move straight up or down if the "phi" is such that we are directly over a pole:
            if (phi == 0 || phi == PI) {
				pos.x = pos.y = 0;
				mgr.cameraComp.transform.position = Utility.ConvertPosition(pos, mgr.targetObj, mgr._universeObj);
                // At the far pole theta is flipped so the up vector keeps the same screen heading.
                if (phi == PI)
                    theta = FlipTheta (theta);
                var upVect = new Vector3((float) Math.Cos (theta), (float) Math.Sin (theta), 0);
                mgr.SetAimConstraintWorldUp(upVect);
				mgr.InvalidateLastCameraPosition();
			}
            else {
				var (x, y, z) = Utility.ConvertToCartesian(r, theta, phi);
				pos = Utility.ConvertPosition(new Vector3(x, y, z), mgr.targetObj, mgr._universeObj);
				mgr.cameraComp.transform.position = pos;
                mgr.SetAimConstraintWorldUp(Vector3.back);
            }

            mgr.InvalidateLastCameraPosition();

            return elapsedTime == duration;
        }
    }

    /// <summary>
    /// Continues a released drag by panning with deltas that shrink by a factor of 0.85 each frame
    /// until both are below 0.1. The decay counts frames, not time: starting from 10, it stops
    /// after 29 frames.
    /// </summary>
    private class PanInertiaAnimation : Animation {
        private float _deltaX;
        private float _deltaY;

        public PanInertiaAnimation(OurGalaxy mgr, float initialDeltaX, float initialDeltaY) : base(mgr) {
            _deltaX = initialDeltaX;
            _deltaY = initialDeltaY;
        }

        public override bool Update(float timeStep) {
            base.Update(timeStep);

            mgr.PanCameraBy(_deltaX, _deltaY);

            _deltaX *= 0.85f;
            _deltaY *= 0.85f;

            mgr.InvalidateLastCameraPosition();
            return Math.Abs(_deltaX) < 0.1f && Math.Abs(_deltaY) < 0.1f;
        }
    }

    /// <summary>
    /// Moves only the target over the duration while the camera stays in place, so the viewing
    /// distance changes along the way. Start values are captured on the first Update.
    /// </summary>
    private class SetTargetAnimation : Animation {
        private Vector3 _startTargetPos;
        private readonly Vector3 _endTargetPos;

        public SetTargetAnimation(OurGalaxy mgr, float duration, Vector3 endTargetPos) : base(mgr, duration) {
            this._endTargetPos = endTargetPos;
        }

        public override bool Update(float timeStep) {
            base.Update(timeStep);

            if (elapsedTime == 0) {
                _startTargetPos = mgr.targetObj.transform.position;
            }

            elapsedTime += timeStep;
            if (elapsedTime > duration) {
                elapsedTime = duration;
            }

            var ratio = elapsedTime / duration;
			var x = _startTargetPos.x + (_endTargetPos.x - _startTargetPos.x) * ratio;
			var y = _startTargetPos.y + (_endTargetPos.y - _startTargetPos.y) * ratio;
			var z = _startTargetPos.z + (_endTargetPos.z - _startTargetPos.z) * ratio;
            mgr.SetTargetPosition(new Vector3(x, y, z));
            mgr.LookAtTarget();

            mgr.InvalidateLastCameraPosition();
            return elapsedTime == duration;
        }
    }
}
