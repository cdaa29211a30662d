/*
 * Assembles the application's whole scene in code: Make creates every GameObject as a descendant
 * of one root, adds the components the src scripts need and fills their fields, reaching the
 * private serialized fields of OpenVRDashboardOverlay by reflection through Set. One RenderTexture
 * ties the parts together: it is the UI camera's target, the dashboard overlay's texture and the
 * gaze visualizer's renderTexture, while the canvas's GraphicRaycaster is shared by the overlay
 * and the visualizer. FlowController receives the pages, overlays, buttons and the Calibration
 * object, and both button clicks and overlay events are routed to its handlers. UV and GazeAt then
 * turn a built UI element into overlay coordinates and into the gaze direction that looks at it.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valve.VR;
using ViveSR.anipal.Eye;
using ViveSR.anipal.Eye.Calibration;

/// <summary>
/// The scene as the Unity scene holds it: every object and component that src/'s serialized
/// fields name, wired as the inspector would, with blank placeholders for art. Build makes it
/// under an inactive root and then activates it, so that every field is set before Awake.
/// </summary>
public class Scene
{
    /// <summary>
    /// Pixel size shared by the render texture and the full-screen canvas rects; UV and GazeAt
    /// divide by these, so changing them moves every computed gaze target.
    /// </summary>
    public const int Width = 1024, Height = 768;
    public const string CompanyName = "EyeTracking";
    /// <summary>
    /// Passed to the overlay as m_key; OpenVR refuses to create a second overlay under a key that
    /// is already in use.
    /// </summary>
    public const string DashboardKey = "vive.pro.eye.calibration.dashboard";
    /// <summary>The dashboard overlay's width in metres (OpenVRDashboardOverlay's default).</summary>
    public const float OverlayWidthInMeters = 1.5f;

    public GameObject Root, Canvas, LandingPage, EvaluationPage, Calibration;
    public GameObject LandingPageIntroText, LoadingOverlay, ErrorOverlay, BackgroundOverlay;
    public FlowController Flow;
    public OpenVRDashboardOverlay Overlay;
    public RenderTexture Texture;
    public ToggleSpriteSwap Toggle;
    public Button CalibrateButton, CloseButton;
    public GameObject DisabledCalibrateButton;
    public Text LastCalibratedText, CalibrateLabel;
    /// <summary>
    /// Filled by the dot loop in Make in the order of dotCentres, so Dots[0] is Dot1, centred at
    /// (212, 460).
    /// </summary>
    public readonly List<Selectable> Dots = new List<Selectable>();
    public SRanipal_CalibrationVisualizer Visualizer;

    /// <summary>
    /// Application identity is set before Make, so it is already in place when activating the root
    /// wakes the components.
    /// </summary>
    public static Scene Build()
    {
        Application.companyName = CompanyName;
        Application.productName = "EyeDashboard";
        Scene s = new Scene();
        s.Make();
        // Activating the root sends Awake and OnEnable down the hierarchy, except below objects
        // Make left inactive (EvaluationPage, the three overlays, Calibration, FocusPoint, the
        // real Calibrate button, InstructionBoard), whose components wait until those objects are
        // activated.
        s.Root.SetActive(true);
        return s;
    }

    void Make()
    {
        Root = new GameObject("Scene");
        // Deactivated before anything is added, so no AddComponent call below wakes a component
        // while its fields are still unset.
        Root.SetActive(false);
        Add<OpenVRManager>("OpenVRManager");
        Add<HVRManager>("HVRManager");
        Add<WindowManager>("WindowManager");
        Add<EventSystem>("EventSystem");
        Add<SRanipal_Eye_Framework>("SRanipal_Eye_Framework");
        Add<SRanipal_EyeTrackingSettingSample>("SRanipal_EyeTrackingSettingSample");

        // 24-bit depth buffer; this one texture becomes the camera's target, the overlay's
        // m_overlayTexture and the gaze visualizer's renderTexture.
        Texture = new RenderTexture(Width, Height, 24);
        Camera camera = Add<Camera>("UICamera");
        camera.targetTexture = Texture;

        // Rects given to Ui are absolute canvas pixels with the origin at the bottom left, not
        // offsets from the parent, which is why each child label repeats its parent's rect.
        Canvas = Ui("Canvas", Root, 0, 0, Width, Height);
        Canvas.AddComponent<Canvas>();
        GraphicRaycaster raycaster = Canvas.AddComponent<GraphicRaycaster>();

        // Landing page
        LandingPage = Ui("LandingPage", Canvas, 0, 0, Width, Height);
        // This one Direction label serves Localization as landingDirection and Flow as
        // landingPageIntroText.
        Text direction = Label("Direction", LandingPage, 112, 520, 800, 120);
        LandingPageIntroText = direction.gameObject;
        LastCalibratedText = Label("LastCalibrated", LandingPage, 112, 420, 800, 80);
        GameObject toggleObject = Ui("EnableToggle", LandingPage, 112, 300, 400, 60);
        Image toggleImage = toggleObject.AddComponent<Image>();
        Toggle = toggleObject.AddComponent<ToggleSpriteSwap>();
        Toggle.targetImage = toggleImage;
        Toggle.onSprite = new Sprite { name = "toggle_on" };
        Toggle.offSprite = new Sprite { name = "toggle_off" };
        // The toggle's Button is what takes the click; its onClick is routed to
        // Flow.EnableToggleClickHandler once Flow exists.
        Button toggleButton = Clickable(toggleObject, toggleImage);
        Text toggleLabel = Label("Label", toggleObject, 112, 300, 400, 60);
        CalibrateButton = TextButton("CalibrateButton", LandingPage, 312, 150, 400, 80, out CalibrateLabel);
        // The real button and the grey DisabledCalibrateButton occupy the same rect; at start only
        // the grey one is visible, and Flow is given both.
        CalibrateButton.gameObject.SetActive(false);
        DisabledCalibrateButton = Ui("DisabledCalibrateButton", LandingPage, 312, 150, 400, 80);
        DisabledCalibrateButton.AddComponent<Image>().color = new Color(0.5f, 0.5f, 0.5f);
        Text disabledLabel = Label("Label", DisabledCalibrateButton, 312, 150, 400, 80);

        // Evaluation page
        EvaluationPage = Ui("EvaluationPage", Canvas, 0, 0, Width, Height);
        EvaluationPage.SetActive(false);
        Text testTitle = Label("Title", EvaluationPage, 112, 640, 800, 80);
        Text testDirection = Label("Direction", EvaluationPage, 112, 560, 800, 60);
        // Five dot centres stored as flattened x, y pairs in canvas pixels; pair i/2 becomes the
        // object Dot(i/2 + 1).
        float[] dotCentres = { 212, 460, 812, 460, 512, 340, 212, 220, 812, 220 };
        for (int i = 0; i < dotCentres.Length; i += 2)
        {
            // Each 60x60 rect is shifted by 30 to centre it: the first pair (212, 460) gives Dot1
            // the rect (182, 430, 60, 60), which UV turns into about (0.207, 0.401).
            GameObject dot = Ui("Dot" + (i / 2 + 1), EvaluationPage, dotCentres[i] - 30, dotCentres[i + 1] - 30, 60, 60);
            dot.tag = "EyeUI";
            Image dotImage = dot.AddComponent<Image>();
            Selectable selectable = dot.AddComponent<Selectable>();
            selectable.targetGraphic = dotImage;
            // Only the normal and highlighted colours are set; the highlight is the same blue that
            // TextButton gives its labels.
            selectable.colors = new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.2f, 0.6f, 1f) };
            Dots.Add(selectable);
        }
        Text closeLabel;
        CloseButton = TextButton("CloseButton", EvaluationPage, 412, 40, 200, 70, out closeLabel);
        // The visualizer gets the canvas's raycaster and the shared render texture here; its
        // dashboardOverlay is assigned once the overlay component exists below.
        DashboardGazeVisualizer gaze = EvaluationPage.AddComponent<DashboardGazeVisualizer>();
        gaze.graphicRaycaster = raycaster;
        gaze.renderTexture = Texture;

        // Overlays over the pages
        BackgroundOverlay = Ui("Background", Canvas, 0, 0, Width, Height);
        // Created after both pages, so the three overlays are later siblings on the canvas and sit
        // above the pages; with raycastTarget off, the full-screen background does not take
        // raycasts meant for the controls beneath it.
        BackgroundOverlay.AddComponent<Image>().raycastTarget = false;
        BackgroundOverlay.SetActive(false);
        // Loading and Error share one centred rect; all three overlays start hidden.
        Text loading = Label("Loading", Canvas, 312, 344, 400, 80);
        LoadingOverlay = loading.gameObject;
        LoadingOverlay.SetActive(false);
        Text initFailed = Label("Error", Canvas, 312, 344, 400, 80);
        ErrorOverlay = initFailed.gameObject;
        ErrorOverlay.SetActive(false);

        // The dashboard overlay
        Overlay = Add<OpenVRDashboardOverlay>("DashboardOverlay");
        // These are private fields of OpenVRDashboardOverlay, filled by name through Set.
        Set(Overlay, "m_key", DashboardKey);
        Set(Overlay, "m_name", "Eye Tracking");
        Set(Overlay, "m_overlayTexture", Texture);
        Set(Overlay, "m_thumbnailTexture", new Texture2D(256, 256));
        // The overlay gets the UI camera and the same raycaster the gaze visualizer was given.
        Set(Overlay, "m_overrideOverlayTextureCamera", camera);
        Set(Overlay, "m_graphicRaycaster", raycaster);
        gaze.dashboardOverlay = Overlay;

        // Calibration, inactive until the Calibrate button starts it
        Calibration = new GameObject("Calibration");
        // Created directly rather than through Add, which adds only a single component.
        Calibration.transform.SetParent(Root.transform);
        Calibration.SetActive(false);
        Visualizer = Calibration.AddComponent<SRanipal_CalibrationVisualizer>();
        Calibration.AddComponent<SRanipal_CalibrationStarter>().CalibrationVisualizer = Visualizer;
        Calibration.AddComponent<SRanipal_CalibrationProcesser>();
        SRanipal_CalibrationAnimator animator = Calibration.AddComponent<SRanipal_CalibrationAnimator>();
        Calibration.AddComponent<HideIPDOverlay>();
        // FocusPoint hangs off Root rather than Calibration and is itself inactive, so activating
        // Calibration does not show it.
        GameObject focusPoint = Child("FocusPoint", Root);
        focusPoint.SetActive(false);
        animator.FocusPointRef = focusPoint;

        SRanipal_CalibrationVisualizer v = Visualizer;
        v.canvas = Child("Canvas", Calibration);
        v.posGuide = Child("PosGuide", v.canvas);
        // The calibration labels get zero rects, so UV would place each at the canvas's top-left
        // corner, (0, 1); they are wired to Localization below.
        Text hmdDirection = Label("Direction", v.posGuide, 0, 0, 0, 0);
        v.hmdWhite = Child("HmdWhite", v.posGuide);
        v.hmdBlue = Child("HmdBlue", v.posGuide);
        v.arrowUp = Child("ArrowUp", v.posGuide);
        v.arrowDown = Child("ArrowDown", v.posGuide);
        v.posCheck = Child("PosCheck", v.posGuide);
        v.positionCheckParticle = v.posCheck.AddComponent<ParticleSystem>();
        v.hmdProgress = Child("HmdProgress", v.posGuide);
        v.hmdBar = v.hmdProgress.AddComponent<Animator>();
        v.ipdGuide = Child("IpdGuide", v.canvas);
        Text ipdDirection = Label("Direction", v.ipdGuide, 0, 0, 0, 0);
        v.clockwise = Child("Clockwise", v.ipdGuide);
        v.antiClockwise = Child("AntiClockwise", v.ipdGuide);
        v.handleWhite = Child("HandleWhite", v.ipdGuide);
        v.handleBlue = Child("HandleBlue", v.ipdGuide);
        v.ipdCheck = Child("IpdCheck", v.ipdGuide);
        v.ipdCheckParticle = v.ipdCheck.AddComponent<ParticleSystem>();
        v.ipdProgress = Child("IpdProgress", v.ipdGuide);
        v.ipdBar = v.ipdProgress.AddComponent<Animator>();
        v.handleCurve = new AnimationCurve(new Keyframe(-0.2f, -1f), new Keyframe(0.2f, 1f));
        v.instructionBoard = Child("InstructionBoard", Calibration);
        // Inactive like FocusPoint: activating Calibration shows neither the board nor its Hint,
        // Success and Failed labels.
        v.instructionBoard.SetActive(false);
        Text hint = Label("Hint", v.instructionBoard, 0, 0, 0, 0);
        v.hint = hint.gameObject;
        Text success = Label("Success", v.instructionBoard, 0, 0, 0, 0);
        v.success = success.gameObject;
        Text failed = Label("Failed", v.instructionBoard, 0, 0, 0, 0);
        v.failed = failed.gameObject;

        // The flow over all of it
        Flow = Add<FlowController>("FlowController");
        // Flow is created after everything it references, and its fields are filled while Root is
        // still inactive.
        Flow.dashboardOverlay = Overlay;
        Flow.landingPage = LandingPage;
        Flow.evaluationPage = EvaluationPage;
        Flow.lastCalibratedTimeText = LastCalibratedText;
        Flow.landingPageIntroText = LandingPageIntroText;
        Flow.calibration = Calibration;
        Flow.loadingOverlay = LoadingOverlay;
        Flow.errorOverlay = ErrorOverlay;
        Flow.backgroundOverlay = BackgroundOverlay;
        Flow.calibrateButton = CalibrateButton.gameObject;
        Flow.disabledCalibrateButton = DisabledCalibrateButton;
        Flow.enableToggle = Toggle;
        toggleButton.onClick.AddListener(Flow.EnableToggleClickHandler);
        CalibrateButton.onClick.AddListener(Flow.CalibrateButtonClickHandler);
        CloseButton.onClick.AddListener(Flow.EvaluationPageCloseHandler);
        // These replace the overlay's own UnityEvents; shown and hidden get events with no
        // listener rather than null.
        Set(Overlay, "m_onDashboardActivated", Event(Flow.DashboardActivatedHandler));
        Set(Overlay, "m_onDashboardDeactivated", Event(Flow.DashboardDeactivatedHandler));
        Set(Overlay, "m_onOverlayShown", Event(null));
        Set(Overlay, "m_onOverlayHidden", Event(null));

        // Localization receives every Text built above except LastCalibratedText, which goes to
        // Flow instead.
        Localization l = Add<Localization>("Localization");
        l.landingDirection = direction;
        l.landingCalibrateButtonLabel = CalibrateLabel;
        l.landingDisabledCalibrateButtonLabel = disabledLabel;
        l.landingEnableToggleLabel = toggleLabel;
        l.testTitle = testTitle;
        l.testDirection = testDirection;
        l.testCloseButtonLabel = closeLabel;
        l.calibrationLoading = loading;
        l.calibrationInitFailed = initFailed;
        l.calibrationHmdDirection = hmdDirection;
        l.calibrationIpdDirection = ipdDirection;
        l.calibrationCollectPointDirection = hint;
        l.calibrationSuccess = success;
        l.calibrationFailed = failed;
    }

    /// <summary>Where a UI object's centre lies on the overlay, 0..1 from the top left.</summary>
    public static Vector2 UV(Component c)
    {
        // The cast throws InvalidCastException for a component whose object has a plain Transform.
        // Because rect is in absolute canvas pixels, its centre divided by the canvas size gives
        // the position; v is flipped because the rect origin is at the bottom left.
        Vector2 centre = ((RectTransform)c.transform).rect.center;
        return new Vector2(centre.x / Width, 1f - centre.y / Height);
    }

    /// <summary>The gaze direction (headset frame, +z forward) that looks at (u, v) of the open dashboard.</summary>
    public static Vector3 GazeAt(Vector2 uv)
    {
        // The overlay is OverlayWidthInMeters wide and keeps the canvas aspect, so it is 1.5 * 768
        // / 1024 = 1.125 m high; the centre (0.5, 0.5) gives (0, 0, 2), and Dot1's (0.207, 0.401)
        // gives about (-0.44, 0.11, 2). The result is a point on the plane at DashboardDistance,
        // not a unit vector.
        float height = OverlayWidthInMeters * Height / Width;
        return new Vector3((uv.x - 0.5f) * OverlayWidthInMeters, (0.5f - uv.y) * height, VRRuntime.DashboardDistance);
    }

    T Add<T>(string name) where T : Component, new()
    {
        return Child(name, Root).AddComponent<T>();
    }

    static GameObject Child(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    static GameObject Ui(string name, GameObject parent, float x, float y, float w, float h)
    {
        // Requested at construction so the transform is a RectTransform, which the cast below and
        // UV both rely on.
        GameObject go = new GameObject(name, typeof(RectTransform));
        ((RectTransform)go.transform).rect = new Rect(x, y, w, h);
        go.transform.SetParent(parent.transform);
        return go;
    }

    static Text Label(string name, GameObject parent, float x, float y, float w, float h)
    {
        return Ui(name, parent, x, y, w, h).AddComponent<Text>();
    }

    /// <summary>A PointerUI button, as OpenVRDashboardOverlay expects.</summary>
    static Button Clickable(GameObject go, Image image)
    {
        go.tag = "PointerUI";
        Button b = go.AddComponent<Button>();
        b.targetGraphic = image;
        return b;
    }

    /// <summary>A button whose label changes colour on pointer enter and exit.</summary>
    static Button TextButton(string name, GameObject parent, float x, float y, float w, float h, out Text label)
    {
        GameObject go = Ui(name, parent, x, y, w, h);
        Button b = Clickable(go, go.AddComponent<Image>());
        // The label covers the button's own rect; its TextColorTransition is driven by the
        // EventTrigger, not by the Button.
        label = Label("Label", go, x, y, w, h);
        TextColorTransition transition = label.gameObject.AddComponent<TextColorTransition>();
        transition.normalColor = Color.white;
        transition.highlightedColor = new Color(0.2f, 0.6f, 1f);
        EventTrigger trigger = go.AddComponent<EventTrigger>();
        trigger.triggers.Add(Entry(EventTriggerType.PointerEnter, transition.TransitionToHighlightedColor));
        trigger.triggers.Add(Entry(EventTriggerType.PointerExit, transition.TransitionToNormalColor));
        return b;
    }

    static EventTrigger.Entry Entry(EventTriggerType id, UnityAction action)
    {
        EventTrigger.Entry e = new EventTrigger.Entry { eventID = id };
        // The event data is dropped, because the wrapped action takes no arguments.
        e.callback.AddListener(data => action());
        return e;
    }

    static UnityEvent Event(UnityAction action)
    {
        UnityEvent e = new UnityEvent();
        if (action != null) e.AddListener(action);
        return e;
    }

    static void Set(object target, string field, object value)
    {
        // GetField with these flags searches only instance, non-public fields and does not return
        // private fields declared in a base class; when none matches it returns null, and the
        // SetValue call then throws NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
