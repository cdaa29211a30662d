using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valve.VR;

/// <summary>
/// An overlay added to SteamVR's system dashboard.
/// </summary>
public class OpenVRDashboardOverlay : MonoBehaviour
{
    #region Private Fields

    /// <summary>
    /// The handle of this overlay.
    /// </summary>
    private ulong m_overlayHandle = OpenVR.k_ulOverlayHandleInvalid;

    /// <summary>
    /// The handle of the thumbnail overlay.
    /// </summary>
    private ulong m_thumbnailHandle = OpenVR.k_ulOverlayHandleInvalid;

    /// <summary>
    /// The texture from Unity that displayed on this overlay.
    /// </summary>
    private Texture m_internalOverlayTexture;

    /// <summary>
    /// The struct of overlay texture.
    /// </summary>
    private Texture_t m_overlayTextureStruct;

    /// <summary>
    /// The struct of thumbnail texture.
    /// </summary>
    private Texture_t m_thumbnailTextureStruct;

    /// <summary>
    /// The struct for storing the returned event data.
    /// </summary>
    private VREvent_t m_event;

    #region Inspector Fields

    /// <summary>
    /// The unique key of this overlay. The key will be automatically generated according to
    /// <see cref="Application.productName"/> and <see cref="Application.companyName"/> if
    /// not specified.
    /// </summary>
    [SerializeField] private string m_key;

    /// <summary>
    /// The display name in SteamVR dashboard list.
    /// </summary>
    [SerializeField] private string m_name;

    /// <summary>
    /// The texture displayed on this overlay. If it's a <see cref="RenderTexture"/>, when you add
    /// a camera to <see cref="m_overrideOverlayTextureCamera"/>, it will be rendered by the specified
    /// camera.
    /// 
    /// You can set this through the <see cref="overlayTexture"/>.
    /// </summary>
    [SerializeField] private Texture m_overlayTexture;

    /// <summary>
    /// The mirror of <see cref="m_overlayTexture"/>. Used to check whether the texture is changed.
    /// </summary>
    private Texture ms_overlayTexture;

    /// <summary>
    /// This is true if the <see cref="m_overlayTexture"/> is a <see cref="RenderTexture"/>.
    /// </summary>
    private bool m_isOverlayRenderTexture;

    /// <summary>
    /// The texture displayed on this overlay when user is viewing the thumbnail list in SteamVR dashboard.
    /// </summary>
    [SerializeField] private Texture m_thumbnailTexture;

    /// <summary> The mirror of <see cref="m_thumbnailTexture"/>. </summary>
    private Texture ms_thumbnailTexture;

    /// <summary>
    /// This camera will overrides the texture of this overlay if <see cref="m_overlayTexture"/> is
    /// a <see cref="RenderTexture"/>. Won't render any textures if null.
    /// </summary>
    [SerializeField] private Camera m_overrideOverlayTextureCamera;

    /// <summary>
    /// Overrides the width of the overlay texture. Won't be used if empty.
    /// </summary>
    [SerializeField] private int m_overrideWidth;

    /// <summary>
    /// Overrides the height of the overlay texture. Won't be used if empty.
    /// </summary>
    [SerializeField] private int m_overrideHeight;

    /// <summary>
    /// The sorting order of overlays in this dashboard.
    /// </summary>
    [SerializeField] private uint m_sortOrder = 0;

    /// <summary> The mirror of <see cref="m_sortOrder"/>. </summary>
    private uint ms_sortOrder = 0;

    /// <summary>
    /// The aspect ratio of the overlay texture. If it's empty then the aspect ratio of the texture
    /// of this overlay will be used.
    /// </summary>
    [SerializeField] private float m_textureAspect;

    /// <summary> The mirror of <see cref="m_textureAspect"/>. </summary>
    private float ms_textureAspect = 0f;

    /// <summary>
    /// The mirror of <see cref="m_textureColor"/>.
    /// </summary>
    private Color ms_textureColor;

    /// <summary>
    /// The color space of the textures of this overlay.
    /// </summary>
    [SerializeField] private EColorSpace m_textureColorSpace = EColorSpace.Auto;

    /// <summary> The mirror of <see cref="m_textureColorSpace"/>. </summary>
    private EColorSpace ms_textureColorSpace = EColorSpace.Auto;

    /// <summary>
    /// The VROverlayEvent triggered when this dashboard overlay is activated.
    /// </summary>
    [SerializeField] private UnityEngine.Events.UnityEvent m_onDashboardActivated;

    /// <summary>
    /// The VROverlayEvent triggered when this dashboard overlay is deactivated.
    /// </summary>
    [SerializeField] private UnityEngine.Events.UnityEvent m_onDashboardDeactivated;

    /// <summary>
    /// The VROverlayEvent triggered when this dashboard overlay is supposed to shown up immediately (While
    /// <see cref="isDashboardActive"/>).
    /// </summary>
    [SerializeField] private UnityEngine.Events.UnityEvent m_onOverlayShown;

    /// <summary>
    /// The VROverlayEvent triggered when this dashboard overlay is supposed to hide immediately (While
    /// <see cref="isDashboardActive"/>).
    /// </summary>
    [SerializeField] private UnityEngine.Events.UnityEvent m_onOverlayHidden;

    #endregion

    /// <summary>
    /// Whether the texture is changed and need to be applied to the overlay.
    /// </summary>
    private bool m_isOverlayTextureDirty = true;

    /// <summary>
    /// Whether the thumbnail texture is changed and need to be applied to the overlay.
    /// </summary>
    private bool m_isThumbnailTextureDirty = true;

    /// <summary>
    /// This struct is used for SteamVR knowing which part of overlay texture should be rendered.
    /// </summary>
    private VRTextureBounds_t m_vrTextureBounds = new VRTextureBounds_t
    {
        uMin = 0f,
        vMin = 1f,
        uMax = 1f,
        vMax = 0f
    };

    /// <summary>
    /// The method used for input controlling this overlay surface.
    /// </summary>
    [SerializeField] private VROverlayInputMethod m_inputMethod = VROverlayInputMethod.Mouse;

    /// <summary>
    /// The mirror of <see cref="m_inputMethod"/>.
    /// </summary>
    private VROverlayInputMethod ms_inputMethod = VROverlayInputMethod.Mouse;

    /// <summary>
    /// The scale of the position of the pointer projected on this overlay. Staying in (0, 0) means left-top,
    /// and (1, 1) means right-bottom.
    /// </summary>
    private Vector2 m_mouseScale = Vector2.one;

    /// <summary> The mirror of <see cref="m_mouseScale"/>. </summary>
    private Vector2 ms_mouseScale = Vector2.one;

    /// <summary>
    /// How wide the overlay surface is in meters.
    /// </summary>
    [SerializeField] private float m_textureWidthInMeters = 1.5f;

    /// <summary>
    /// The mirror of <see cref="m_textureWidthInMeters"/>.
    /// </summary>
    private float ms_textureWidthInMeters = 1.5f;

    /// <summary>
    /// The multiply color of the overlay texture.
    /// </summary>
    [SerializeField] private Color m_textureColor = Color.white;

    /// <summary>
    /// The targets that received pointer enter events in the last frame.
    /// </summary>
    private HashSet<Selectable> m_currentTargets = new HashSet<Selectable>();

    /// <summary>
    /// The targets that received pointer down events in the last frame.
    /// </summary>
    private HashSet<Selectable> m_pressedTargets = new HashSet<Selectable>();

    #endregion

    #region Public Static Field

    /// <summary>
    /// Whether the static members are initialized.
    /// </summary>
    private static bool s_staticInitialized = false;

    /// <summary>
    /// The size of VREvent_t struct, used for polling the event.
    /// </summary>
    private static uint s_sizeofVREventT;

    /// <summary>
    /// The texture type of overlay texture, can only be DX11 or OpenGL for now.
    /// </summary>
    private static ETextureType s_textureType;

    /// <summary>
    /// The first initialized CVROverlay of the attached camera. Won't be released after destroying
    /// the attached GameObject.
    /// </summary>
    private static CVROverlay s_vrOverlay;
    #endregion

    #region Public Function

    #region VROverlay Interface

    #region Getters

    /// <summary>
    /// Gets the overlay handle of this dashboard overlay.
    /// </summary>
    public ulong overlayHandle { get { return m_overlayHandle; } }

    /// <summary>
    /// Gets whether the overlay of this attached camera is initialized or not.
    /// </summary>
    public bool isOverlayCreated { get; private set; }

    /// <summary>
    /// Gets whether the dashboard is opening or not.
    /// </summary>
    public bool isDashboardActive { get; private set; }

    /// <summary>
    /// Gets whether the overlay is shown.
    /// </summary>
    public bool isOverlayVisible { get; private set; }

    /// <summary>
    /// Gets or sets the texture displayed when the dashboard is opening. Won't be shown if the overlay
    /// is hided.
    /// </summary>
    public Texture overlayTexture
    {
        get { return m_overlayTexture; }
        set
        {
            // Assigning only marks the texture dirty and caches its native handle. The upload to
            // SteamVR happens in Update.
            m_overlayTexture = value;
            UpdateOverlayTextureProp();
        }
    }

    /// <summary>
    /// Gets or sets the template texture displayed when the dashboard is closed, and you're viewing
    /// the thumbnail panel of VR apps.
    /// </summary>
    public Texture thumbnailTexture
    {
        get { return m_thumbnailTexture; }
        set
        {
            // As with the overlay texture, the upload is left to Update.
            m_thumbnailTexture = value;
            UpdateThumbnailTextureProp();
        }
    }

    #region Private Method

    #region Textures

    /// <summary>
    /// Updates the overlay texture if it's changed and marks it as dirty.
    /// </summary>
    private void UpdateOverlayTextureProp()
    {
        UpdateOverlayTextureProp(false);
    }

    /// <summary>
    /// Updates the overlay texture if it's changed and marks it as dirty.
    /// <param name="force">True: Updates and marks the texture as dirty even if it isn't changed.</param>
    /// </summary>
    private void UpdateOverlayTextureProp(bool force)
    {
        // The ms_ mirror holds the last value applied, and comparing against it skips work when
        // nothing changed. Drawing new content into the same texture object does not count as a
        // change.
        if (!force && ms_overlayTexture == m_overlayTexture) return;

        m_isOverlayTextureDirty = true;
        ms_overlayTexture = m_overlayTexture;

        if (m_overlayTexture != null)
        {
            if (m_overlayTexture is RenderTexture)
            {
                m_isOverlayRenderTexture = true;
                ((RenderTexture)m_overlayTexture).colorBuffer.GetNativeRenderBufferPtr();
            }
            else
            {
                m_isOverlayRenderTexture = false;
            }

            m_overlayTextureStruct.handle = m_overlayTexture.GetNativeTexturePtr();
        }
        else
        {
            // A null texture leaves a zero handle in the struct.
            m_overlayTextureStruct.handle = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Updates the thumbnail texture if it's changed and marks it as dirty.
    /// </summary>
    private void UpdateThumbnailTextureProp()
    {
        UpdateThumbnailTextureProp(false);
    }

    /// <summary>
    /// Updates the thumbnail texture if it's changed and marks it as dirty.
    /// <param name="force">True: Updates and marks the texture as dirty even if it isn't changed.</param>
    /// </summary>
    private void UpdateThumbnailTextureProp(bool force)
    {
        if (!force && ms_thumbnailTexture == m_thumbnailTexture) return;

        m_isThumbnailTextureDirty = true;
        ms_thumbnailTexture = m_thumbnailTexture;
        m_thumbnailTextureStruct.handle = m_thumbnailTexture == null ? IntPtr.Zero : m_thumbnailTexture.GetNativeTexturePtr();
    }
    #endregion

    #region Appearance

    #region Properties

    /// <summary>
    /// Updates the sort order for rendering order of overlays in this dashboard, if the sort order is changed.
    /// </summary>
    private void UpdateSortOrder()
    {
        // These argument-less wrappers do nothing until both the OpenVR overlay interface and this
        // overlay's handle exist.
        if (!EnsureVROverlay() || !isOverlayCreated) return;

        UpdateSortOrder(false, s_vrOverlay, m_overlayHandle);
    }

    /// <summary>
    /// Updates the sort order for rendering order of overlays in this dashboard, if the sort order is changed.
    /// <param name="force">True: Update the sort order value even if it's not changed.</param>
    /// </summary>
    private void UpdateSortOrder(bool force, CVROverlay vrOverlay, ulong overlayHandle)
    {
        // Force skips the mirror check. It is used when a new handle needs every value pushed.
        if (!force && ms_sortOrder == m_sortOrder) return;

        ms_sortOrder = m_sortOrder;
        // The mirror is updated before the call, so a failed call is not retried until the value
        // changes again or a forced update runs.
        HandleError(vrOverlay.SetOverlaySortOrder(overlayHandle, m_sortOrder));
    }


    /// <summary>
    /// Updates the method for input controlling of this overlay.
    /// </summary>
    private void UpdateInputMethod()
    {
        if (!EnsureVROverlay() || !isOverlayCreated) return;

        UpdateInputMethod(false, s_vrOverlay, m_overlayHandle);
    }

    /// <summary>
    /// Updates the method for input controlling of this overlay.
    /// <param name="force">True: Update the input method even if it's not changed.</param>
    /// </summary>
    private void UpdateInputMethod(bool force, CVROverlay vrOverlay, ulong overlayHandle)
    {
        if (!force && ms_inputMethod == m_inputMethod) return;

        ms_inputMethod = m_inputMethod;
        HandleError(vrOverlay.SetOverlayInputMethod(overlayHandle, m_inputMethod));
    }

    /// <summary>
    /// Sets up the input method of this overlay, can be used for switching the interaction method.
    /// </summary>
    /// <param name="method">The input method of this overlay.</param>
    public void SetInputMethod(VROverlayInputMethod method)
    {
        // Only stores the value. Update applies it through UpdateInputMethod on the next frame.
        m_inputMethod = method;
    }


    /// <summary>
    /// Updates the scale of mouse, if it's changed.
    /// </summary>
    private void UpdateMouseScale()
    {
        if (!EnsureVROverlay() || !isOverlayCreated) return;

        UpdateMouseScale(false, s_vrOverlay, m_overlayHandle);
    }

    /// <summary>
    /// Updates the scale of mouse, if it's changed.
    /// <param name="force">True: Updates the scale of mouse even if it's not changed.</param>
    /// </summary>
    private void UpdateMouseScale(bool force, CVROverlay vrOverlay, ulong overlayHandle)
    {
        if (!force && ms_mouseScale == m_mouseScale) return;
        // x stays 1 while y becomes height divided by width, so SteamVR reports mouse y in
        // 0..height/width. Example: a 1024×512 texture gives a scale of (1, 0.5).
        m_mouseScale.y = m_overlayTexture != null ? (float)m_overlayTexture.height / m_overlayTexture.width : 1f;

        ms_mouseScale = m_mouseScale;
        var mouseScale = new HmdVector2_t() { v0 = m_mouseScale.x, v1 = m_mouseScale.y };
        HandleError(vrOverlay.SetOverlayMouseScale(overlayHandle, ref mouseScale));
    }


    /// <summary>
    /// Updates the width of overlay texture in meters, if it's changed.
    /// </summary>
    private void UpdateTextureWidthInMeters()
    {
        if (!EnsureVROverlay() || !isOverlayCreated) return;

        UpdateTextureWidthInMeters(false, s_vrOverlay, m_overlayHandle);
    }

    /// <summary>
    /// Updates the width of overlay texture in meters, if it's changed.
    /// <param name="force">True: Updates the width even if it isn't changed.</param>
    /// </summary>
    private void UpdateTextureWidthInMeters(bool force, CVROverlay vrOverlay, ulong overlayHandle)
    {
        if (!force && ms_textureWidthInMeters == m_textureWidthInMeters) return;

        ms_textureWidthInMeters = m_textureWidthInMeters;
        HandleError(vrOverlay.SetOverlayWidthInMeters(overlayHandle, m_textureWidthInMeters));
    }


    /// <summary>
    /// Updates the aspect ratio of overlay texture, if it's changed.
    /// </summary>
    private void UpdateTextureAspect()
    {
        if (!EnsureVROverlay() || !isOverlayCreated) return;

        UpdateTextureAspect(false, s_vrOverlay, m_overlayHandle);
    }

    /// <summary>
    /// Updates the aspect ratio of overlay texture, if it's changed.
    /// <param name="force">True: Updates the aspect ratio even if it isn't changed.</param>
    /// </summary>
    private void UpdateTextureAspect(bool force, CVROverlay vrOverlay, ulong overlayHandle)
    {
        if (!force && ms_textureAspect == m_textureAspect) return;

        ms_textureAspect = m_textureAspect;


        // Zero or negative means the aspect is taken from the overlay texture. With no texture,
        // nothing is sent.
        if (m_textureAspect <= 0)
        {
            if (m_overlayTexture == null)
            {
                return;
            }
            else
            {
                m_textureAspect = m_overlayTexture.width / m_overlayTexture.height;
            }
        }

        HandleError(vrOverlay.SetOverlayTexelAspect(overlayHandle, m_textureAspect));
    }


    /// <summary>
    /// Updates the color of overlay texture, if it's changed.
    /// </summary>
    private void UpdateTextureColor()
    {
        if (!EnsureVROverlay() || !isOverlayCreated) return;

        UpdateTextureColor(false, s_vrOverlay, m_overlayHandle);
    }

    /// <summary>
    /// Updates the color of overlay texture, if it's changed.
    /// <param name="force">True: Updates color values even if it isn't changed.</param>
    /// </summary>
    private void UpdateTextureColor(bool force, CVROverlay vrOverlay, ulong overlayHandle)
    {
        if (!force && ms_textureColor == m_textureColor) return;

        ms_textureColor = m_textureColor;
        // RGB goes through SetOverlayColor and alpha through SetOverlayAlpha, together forming the
        // multiply colour.
        HandleError(vrOverlay.SetOverlayColor(overlayHandle, m_textureColor.r, m_textureColor.g, m_textureColor.b));
        HandleError(vrOverlay.SetOverlayAlpha(overlayHandle, m_textureColor.a));
    }


    /// <summary>
    /// Updates the color space of overlay texture and thumbnail texture, if it's changed.
    /// </summary>
    private void UpdateTextureColorSpace()
    {
        if (!EnsureVROverlay() || !isOverlayCreated) return;

        UpdateTextureColorSpace(false, s_vrOverlay, m_overlayHandle);
    }

    /// <summary>
    /// Updates the color space of overlay texture and thumbnail texture, if it's changed.
    /// <param name="force">True: Updates the color space even if it isn't changed.</param>
    /// </summary>
    private void UpdateTextureColorSpace(bool force, CVROverlay vrOverlay, ulong overlayHandle)
    {
        if (!force && ms_textureColorSpace == m_textureColorSpace) return;

        // The colour space is also a field of each submitted Texture_t, so both textures are
        // marked dirty to be resubmitted with it.
        m_isOverlayTextureDirty = true;
        m_overlayTextureStruct.eColorSpace = m_textureColorSpace;

        m_isThumbnailTextureDirty = true;
        m_thumbnailTextureStruct.eColorSpace = m_textureColorSpace;

        ms_textureColorSpace = m_textureColorSpace;
        HandleError(vrOverlay.SetOverlayTextureColorSpace(overlayHandle, m_textureColorSpace));
    }
    #endregion

    #endregion

    #endregion

    #region Unity Callback

    /// <summary>
    /// Unity callback. Create the overlay first when enabled.
    /// </summary>
    private void OnEnable()
    {
        // If the overlay cannot be created (no overlay interface, a creation error, or already
        // created), the whole application quits.
        if (!CreateOverlay()) Application.Quit();
    }

    /// <summary>
    /// Unity callback. Destroys the overlay when disabled.
    /// </summary>
    private void OnDisable()
    {
        // Disabling destroys the overlay, so a later OnEnable can create it again.
        DestroyOverlay();
    }


    /// <summary>
    /// Attention: The overlay must be initialized first before called.
    /// Unity callback. Polls events about this overlay every frame, then applies properties changed.
    /// </summary>
    private void Update()
    {
        // Events are read first so visibility and the stored pointer state are current for the
        // steps below.
        UpdateOverlayEvent();

        if (m_overlayTexture is RenderTexture && m_overrideOverlayTextureCamera != null)
        {
            // Rendered before the texture is submitted, so SteamVR receives this frame's image.
            m_overrideOverlayTextureCamera.Render();
        }

        UpdateInputMethod();
        // Forced every frame because a render texture changes content without its handle changing,
        // so the dirty flag alone would miss new frames.
        UpdateOverlayTexture(true);
        UpdateThumbnailTexture(true);
        // Replays the last pointer position from mouse events. Button changes read in this frame's
        // events take effect here.
        UpdateOverlayInput(m_mousePosOnOverlay.x, m_mousePosOnOverlay.y, true);
    }
    #endregion

    #endregion

    #endregion

    #endregion

    #region Other Methods

    /// <summary>
    /// Initialize CVROverlay if it's null.
    /// </summary>
    /// <returns>Whether the vrOverlay is successfully initialized.</returns>
    private bool EnsureVROverlay()
    {
        // Re-read on every call, so s_vrOverlay always reflects OpenVR.Overlay at the time of use.
        s_vrOverlay = OpenVR.Overlay;
        return s_vrOverlay != null;
    }

    /// <summary>
    /// Logs and returns an error when there's any.
    /// </summary>
    /// <param name="error">The returned error value.</param>
    /// <param name="prefix">The prefix added to log statement.</param>
    /// <returns>False if there's an error.</returns>
    private static bool HandleError(EVROverlayError error, string prefix = null)
    {
        if (error != EVROverlayError.None)
        {
            // Uses s_vrOverlay, so this must only be called after EnsureVROverlay has succeeded.
            Debug.Log((string.IsNullOrEmpty(prefix) ? "" : prefix + " ") + s_vrOverlay.GetOverlayErrorNameFromEnum(error));
            return false;
        }

        return true;
    }
    #endregion

    #region Private Method

    /// <summary>
    /// Initialize static variables, call only once for first-created overlay.
    /// </summary>
    private static void StaticInitialize()
    {
        // Runs once per process for all instances, and its results are shared.
        if (s_staticInitialized) return;

        s_staticInitialized = true;

        switch (SystemInfo.graphicsDeviceType)
        {
            case UnityEngine.Rendering.GraphicsDeviceType.OpenGLES2:
            case UnityEngine.Rendering.GraphicsDeviceType.OpenGLCore:
            case UnityEngine.Rendering.GraphicsDeviceType.OpenGLES3:
                {
                    s_textureType = ETextureType.OpenGL;
                    break;
                }
            case UnityEngine.Rendering.GraphicsDeviceType.Vulkan:
                {
                    s_textureType = ETextureType.Vulkan;
                    break;
                }
            // Anything other than the OpenGL variants and Vulkan is submitted as a DirectX
            // texture.
            default:
                {
                    s_textureType = ETextureType.DirectX;
                    break;
                }
        }

        s_sizeofVREventT = (uint)Marshal.SizeOf(typeof(VREvent_t));
    }
    #endregion

    #region VROverlay Interface

    /// <summary>
    /// Creates and initializes the overlay if it isn't created.
    /// </summary>
    /// <returns>True if overlay is successfully initialized.</returns>
    public bool CreateOverlay()
    {
        if (isOverlayCreated)
        {
            Debug.Log("Overlay already created, destroy first before recreate.");
            return false;
        }

        if (!EnsureVROverlay())
        {
            Debug.Log("Fail to get OpenVR.overlay, OpenVR not initizlied or interface version not compatible.");
            return false;
        }

        // The default key is "unity:" plus company and product name, so two instances in one app
        // left without a key get the same key.
        if (string.IsNullOrEmpty(m_key)) m_key = "unity:" + Application.companyName + "." + Application.productName;

        // Creates two handles at once: the panel itself and its thumbnail in the dashboard list.
        var error = s_vrOverlay.CreateDashboardOverlay(m_key, m_name, ref m_overlayHandle, ref m_thumbnailHandle);
        if (error != EVROverlayError.None)
        {
            Debug.Log("CreateDashboardOverlay failed: " + s_vrOverlay.GetOverlayErrorNameFromEnum(error));
            return false;
        }

        Debug.Log("OpenVRDashboardOverlay: Dashboard \"" + m_name + "\" created.");

        // Called only after a successful creation, and before eType is set below, since the
        // texture type comes from here.
        StaticInitialize();

        isOverlayCreated = true;
        // Initial state is read from the runtime, so later shown, hidden and dashboard events
        // update a correct starting point.
        isDashboardActive = s_vrOverlay.IsDashboardVisible();
        isOverlayVisible = s_vrOverlay.IsOverlayVisible(m_overlayHandle);

        m_isOverlayTextureDirty = true;
        m_overlayTextureStruct.eType = s_textureType;
        m_isThumbnailTextureDirty = true;
        m_thumbnailTextureStruct.eType = s_textureType;

        // Every property is pushed with force because a new handle starts with the runtime's
        // defaults, not the mirrored values.
        UpdateOverlayTextureProp(true);
        UpdateThumbnailTextureProp(true);
        UpdateSortOrder(true, s_vrOverlay, m_overlayHandle);
        UpdateInputMethod(true, s_vrOverlay, m_overlayHandle);
        UpdateMouseScale(true, s_vrOverlay, m_overlayHandle);
        UpdateTextureWidthInMeters(true, s_vrOverlay, m_overlayHandle);
        UpdateTextureAspect(true, s_vrOverlay, m_overlayHandle);
        UpdateTextureColor(true, s_vrOverlay, m_overlayHandle);
        UpdateTextureColorSpace(true, s_vrOverlay, m_overlayHandle);
        // vMin 1 and vMax 0 flip the texture vertically as SteamVR samples it.
        HandleError(s_vrOverlay.SetOverlayTextureBounds(m_overlayHandle, ref m_vrTextureBounds));
        // The thumbnail gets aspect, colour, colour space and bounds, but keeps default sort
        // order, input method, mouse scale and width. Force is needed again because the
        // main-handle calls already updated the mirrors.
        UpdateTextureAspect(true, s_vrOverlay, m_thumbnailHandle);
        UpdateTextureColor(true, s_vrOverlay, m_thumbnailHandle);
        UpdateTextureColorSpace(true, s_vrOverlay, m_thumbnailHandle);
        HandleError(s_vrOverlay.SetOverlayTextureBounds(m_thumbnailHandle, ref m_vrTextureBounds));

        // Fires the shown callback for an overlay already visible at creation, so listeners see
        // the same state as after an OverlayShown event.
        if (isOverlayVisible && m_onOverlayShown != null)
        {
            m_onOverlayShown.Invoke();
        }

        return true;
    }

    /// <summary>
    /// Destroys the overlay if it's created.
    /// </summary>
    public void DestroyOverlay()
    {
        if (!isOverlayCreated) return;
        if (!EnsureVROverlay()) return;

        Debug.Log("OpenVRDashboardOverlay: Dashboard \"" + m_name + "\" destroyed.");
        // Cleared before the destroy call, so a failing destroy still leaves this instance free to
        // create again.
        isOverlayCreated = false;
        HandleError(s_vrOverlay.DestroyOverlay(m_overlayHandle));
    }

    /// <summary>
    /// Checks the event of this overlay.
    /// </summary>
    public void UpdateOverlayEvent()
    {
        if (!isOverlayCreated || !EnsureVROverlay()) return;

        // Drains every event queued for this overlay handle each frame.
        while (s_vrOverlay.PollNextOverlayEvent(m_overlayHandle, ref m_event, s_sizeofVREventT))
        {
            switch ((EVREventType)m_event.eventType)
            {
                case EVREventType.VREvent_MouseMove:
                    {
                        // Moves only store the position. Hit testing and UI events happen in
                        // UpdateOverlayInput.
                        UpdateMouseData(m_event.data.mouse);
                    }
                    break;
                    
                case EVREventType.VREvent_MouseButtonDown:
                    {
                        // Down and up only record the button state. Press and click are derived
                        // from its change in UpdateOverlayInput.
                        UpdateMouseData(m_event.data.mouse, true);
                    }
                    break;
                case EVREventType.VREvent_MouseButtonUp:
                    {
                        UpdateMouseData(m_event.data.mouse, false);
                    }
                    break;
                case EVREventType.VREvent_DashboardActivated:
                    {
                        isDashboardActive = true;
                        if (m_onDashboardActivated != null)
                        {
                            m_onDashboardActivated.Invoke();
                        }
                        break;
                    }
                case EVREventType.VREvent_DashboardDeactivated:
                    {
                        isDashboardActive = false;
                        if (m_onDashboardDeactivated != null)
                        {
                            m_onDashboardDeactivated.Invoke();
                        }
                        break;
                    }
                case EVREventType.VREvent_OverlayShown:
                    {
                        isOverlayVisible = true;
                        if (m_onOverlayShown != null)
                        {
                            m_onOverlayShown.Invoke();
                        }
                        break;
                    }
                case EVREventType.VREvent_OverlayHidden:
                    {
                        isOverlayVisible = false;
                        if (m_onOverlayHidden != null)
                        {
                            m_onOverlayHidden.Invoke();
                        }
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Submits the overlay texture if it's changed.
    /// </summary>
    public void UpdateOverlayTexture()
    {
        UpdateOverlayTexture(false);
    }

    /// <summary>
    /// Submits the overlay texture while dashboard is opening.
    /// </summary>
    /// <param name="force">True: Uploads the texture even if it isn't changed.</param>
    public void UpdateOverlayTexture(bool force)
    {
        // Without force, an upload happens only while the overlay is visible and after something
        // marked the texture dirty.
        if (!force && (!isOverlayVisible || !m_isOverlayTextureDirty)) return;
        if (!isOverlayCreated || !EnsureVROverlay() || m_overlayTexture == null) return;

        // The native handle is re-read at each submit instead of using the one cached when the
        // texture was assigned.
        m_overlayTextureStruct.handle = m_overlayTexture.GetNativeTexturePtr();
        m_isOverlayTextureDirty = false;
        s_vrOverlay.SetOverlayTexture(m_overlayHandle, ref m_overlayTextureStruct);
    }

    /// <summary>
    /// Submits the thumbnail texture while user is viewing the overlay list in SteamVR dashboard.
    /// </summary>
    public void UpdateThumbnailTexture()
    {
        UpdateThumbnailTexture(false);
    }

    /// <summary>
    /// Submits the thumbnail texture while user is viewing the overlay list in SteamVR dashboard.
    /// </summary>
    /// <param name="force">True: Uploads the texture even if it isn't changed.</param>
    public void UpdateThumbnailTexture(bool force)
    {
        // Without force, the thumbnail is uploaded only while the dashboard is open and the
        // texture is dirty.
        if (!force && (!isDashboardActive || !m_isThumbnailTextureDirty)) return;
        if (!isOverlayCreated || !EnsureVROverlay() || m_thumbnailTexture == null) return;

        m_thumbnailTextureStruct.handle = m_thumbnailTexture.GetNativeTexturePtr();
        m_isThumbnailTextureDirty = false;
        s_vrOverlay.SetOverlayTexture(m_thumbnailHandle, ref m_thumbnailTextureStruct);
    }
    #region Input

    /// <summary>Stores the mouse position on the overlay from a mouse event.</summary>
    private void UpdateMouseData(VREvent_Mouse_t mouseData)
    {
        m_mousePosOnOverlay.x = mouseData.x;
        m_mousePosOnOverlay.y = mouseData.y;
    }

    /// <summary>Stores the state of the mouse button from a mouse event.</summary>
    private void UpdateMouseData(VREvent_Mouse_t mouseData, bool state)
    {
        switch ((EVRMouseButton)mouseData.button)
        {
            case EVRMouseButton.Left:
                {
                    // Only the left button state drives press and click in UpdateOverlayInput.
                    m_mouseLeftDown = state;
                    break;
                }
            case EVRMouseButton.Right:
                {
                    m_mouseRightDown = state;
                    break;
                }
        }
    }

    /// <summary>
    /// Updates the input for this dashboard overlay.
    /// </summary>
    /// <param name="x">The x axis position of pointer.</param>
    /// <param name="y">The y axis position of pointer.</param>
    /// <param name="isPosFromMouseEvent">
    /// True if the x/y axis is from mouse event, false if it's from device (controller) 
    /// </param>
    public void UpdateOverlayInput(float x, float y, bool isPosFromMouseEvent)
    {
        // Input is processed only while the overlay is visible and there is a texture and a
        // raycaster to hit-test against.
        if (!isOverlayVisible || !isOverlayCreated || !EnsureVROverlay()) return;

        if (m_overlayTexture == null || m_graphicRaycaster == null)
        {
            return;
        }

        // Positions outside 0..1 (mouse-event y scaled back by width/height) are ignored entirely,
        // so no enter, exit, down or up events fire for that call.
        if (x < 0 || x > 1 || y < 0 || (isPosFromMouseEvent ? y * m_overlayTexture.width / m_overlayTexture.height : y) > 1)
        {
            return;
        }

        // Mouse-event y arrives in 0..height/width because of the mouse scale, so it is divided by
        // heightScale to reach 0..1, and y is flipped in both cases. Example: 1024×512 texture, y
        // 0.25 gives 512 × (1 − 0.25/0.5) = 256.
        float heightScale = (float)m_overlayTexture.height / m_overlayTexture.width;
        m_mousePosOnCanvas.x = m_overlayTexture.width * x;
        m_mousePosOnCanvas.y = isPosFromMouseEvent ? m_overlayTexture.height * (1f - y / heightScale) : m_overlayTexture.height * (1f - y);
        PointerEventData pointerData = new PointerEventData(EventSystem.current)
        {
            position = m_mousePosOnCanvas,
            button = PointerEventData.InputButton.Left
        };
        List<RaycastResult> results = new List<RaycastResult>();
        m_graphicRaycaster.Raycast(pointerData, results);
        if (results.Count > 0)
        {
            // Event from real mouse will be automatically set by raycast, so no need to set this again
            // But we still do this if we are using controller, so we can combine mouse and controller input
            pointerData.pointerCurrentRaycast = results[0];
            pointerData.pointerPressRaycast = results[0];
        }

        HashSet<Selectable> previousTargets = new HashSet<Selectable>(m_currentTargets);
        // The previous set is copied before clearing so enter and exit can be derived from the
        // difference.
        m_currentTargets.Clear();
        for (int i = 0; i < results.Count; i++)
        {
            RaycastResult r = results[i];
            // Only Selectables tagged PointerUI, found on the hit object or a parent, receive
            // pointer events. The set keeps one entry even if several hits lead to the same
            // Selectable.
            Selectable s = r.gameObject.GetComponentInParent<Selectable>();
            if (s != null && s.CompareTag("PointerUI"))
            {
                m_currentTargets.Add(s);
            }
        }

        // Pointer Enter
        HashSet<Selectable> enterTargets = new HashSet<Selectable>(m_currentTargets);
        // Enter goes to targets under the pointer now but not last time, and exit to those under
        // it last time but not now.
        enterTargets.ExceptWith(previousTargets);
        foreach (Selectable target in enterTargets)
        {
            ExecuteEvents.Execute(target.gameObject, pointerData, ExecuteEvents.pointerEnterHandler);
        }

        // Pointer Exit
        HashSet<Selectable> exitTargets = new HashSet<Selectable>(previousTargets);
        exitTargets.ExceptWith(m_currentTargets);
        foreach (Selectable target in exitTargets)
        {
            ExecuteEvents.Execute(target.gameObject, pointerData, ExecuteEvents.pointerExitHandler);
        }

        // Pointer Down
        if (m_mouseLeftDown && !m_isPressed)
        {
            // Down fires once on the press edge and records the targets, so up and click later go
            // to this same set even if the pointer moved.
            m_pressedTargets = new HashSet<Selectable>(m_currentTargets);
            foreach (Selectable target in m_pressedTargets)
            {
                ExecuteEvents.Execute(target.gameObject, pointerData, ExecuteEvents.pointerDownHandler);
            }
            m_isPressed = true;
        }

        // Pointer Up
        if (!m_mouseLeftDown && m_isPressed)
        {
            // Pointer Click
            if (m_currentTargets.SetEquals(m_pressedTargets))
            {
                // A click fires only if the pointer is over exactly the same targets on release as
                // on press.
                foreach (Selectable target in m_pressedTargets)
                {
                    ExecuteEvents.Execute(target.gameObject, pointerData, ExecuteEvents.pointerClickHandler);
                }
            }
            // Up always goes to every pressed target, whether or not a click fired.
            foreach (Selectable target in m_pressedTargets)
            {
                ExecuteEvents.Execute(target.gameObject, pointerData, ExecuteEvents.pointerUpHandler);
            }
            m_pressedTargets.Clear();
            m_isPressed = false;
        }
    }
    #endregion

    #region UI

    /// <summary>
    /// The graphic raycaster used for UI.
    /// </summary>
    [SerializeField] private GraphicRaycaster m_graphicRaycaster;
    /// <summary>
    /// True from the press edge to the release edge, which keeps down and up from repeating every
    /// frame.
    /// </summary>
    private bool m_isPressed = false;
    private Vector2 m_mousePosOnOverlay = Vector2.zero;   //mouse position on overlay, in (0.0f - 1.0f), left-bottom corner is (0,0)
    private Vector2 m_mousePosOnCanvas = Vector2.zero;    //mouse position on canvas, in unity unit, left-top corner is (0,0)
    private bool m_mouseLeftDown = false;
    private bool m_mouseRightDown = false;
    #endregion

    #endregion
}
