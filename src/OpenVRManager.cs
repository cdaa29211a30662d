using System.Runtime.InteropServices;
using UnityEngine;
using Valve.VR;
using ViveSR.anipal.Eye.Calibration;

/// <summary>
/// Initializer of OpenVR Products.
/// </summary>
public class OpenVRManager : MonoBehaviour
{
    /// <summary>
    /// The type of the application.
    /// </summary>
    [SerializeField] private EVRApplicationType m_appType = EVRApplicationType.VRApplication_Overlay;

    /// <summary>
    /// Whether the parent application quit. True if quit.
    /// </summary>
    private bool m_isAppQuit = false;

    /// <summary>
    /// Whether the attached GameObject is destroyed. True if destroyed.
    /// </summary>
    private bool m_isDestroyed = false;

    /// <summary>
    /// Whether this manager need to shut down.
    /// </summary>
    private bool m_needShutdown = false;

    /// <summary>
    /// The struct for storing the returned event data.
    /// </summary>
    private VREvent_t m_event;

    /// <summary>
    /// Whether the static members are initialized.
    /// </summary>
    private static bool s_staticInitialized = false;

    /// <summary>
    /// The size of VREvent_t struct, used for polling the event.
    /// </summary>
    private static uint s_sizeofVREventT;

    /// <summary>
    /// Unity callback. Called when the program start.
    /// </summary>
    private void Awake()
    {
        // OpenVR is initialized only if no other component has done so. This instance then owns
        // the runtime and is the one that shuts it down.
        if (OpenVR.System == null)
        {
            EVRInitError initError = EVRInitError.None;
            OpenVR.Init(ref initError, m_appType);

            if (initError != EVRInitError.None)
            {
                Debug.Log("Failed to initialize OpenVR " + m_appType + " : " + initError);
                Application.Quit();
                return;
            }

            Debug.Log("OpenVR initialized successfully");

            // Marks ownership. Shutdown calls OpenVR.Shutdown only when this is set, so a runtime
            // started elsewhere is left running.
            m_needShutdown = true;
        }
        else
        {
            Debug.Log("OpenVR already initialized");
        }

        // Passed to PollNextEvent so the runtime knows how large the event buffer is.
        s_sizeofVREventT = (uint)Marshal.SizeOf(typeof(VREvent_t));
    }

    /// <summary>
    /// Unity callback. Called every frame.
    /// </summary>
    private void Update()
    {
        UpdateEvent();
    }

    /// <summary>
    /// Update the events, e.g. check the quit event.
    /// </summary>
    private void UpdateEvent()
    {
        CVRSystem system = OpenVR.System;

        if (system == null) return;

        // Drains every queued event each frame, not just one.
        while (system.PollNextEvent(ref m_event, s_sizeofVREventT))
        {
            switch ((EVREventType)m_event.eventType)
            {
                case EVREventType.VREvent_Quit:
                    {
                        Debug.Log("Event_Quit: SteamVR shut down");
                        // When SteamVR itself exits, the app quits too, which leads into
                        // OnApplicationQuit and the shutdown path.
                        Application.Quit();
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Unity callback. Called when the program end.
    /// </summary>
    private void OnApplicationQuit()
    {
        m_isAppQuit = true;
        Shutdown();
    }

    /// <summary>
    /// Unity callback. Called when the attached GameObject destroyed.
    /// </summary>
    private void OnDestroy()
    {
        m_isDestroyed = true;
        Shutdown();
    }

    /// <summary>
    /// Shuts down OpenVR if it's the right time.
    /// </summary>
    public void Shutdown()
    {
        Shutdown(false);
    }

    /// <summary>
    /// Shuts down OpenVR.
    /// </summary>
    /// <param name="force">True: Shuts down OpenVR even if it isn't the right time</param>
    public void Shutdown(bool force)
    {
        if (!force)
        {
            // Without force, shutdown waits until both OnApplicationQuit and OnDestroy have run.
            // Whichever of the two comes second performs it.
            if (!m_isDestroyed || !m_isAppQuit) return;
        }

        if (m_needShutdown)
        {
            // Settings are restored before OpenVR.Shutdown, while the runtime can still take them.
            HVRManager.HVRSettingsSetBool("hvr_dashboard", "blockIPDOverlay", false);
            SRanipal_SteamVRUtils.SetOverlayAlpha("system.IPDValue", 1.0f);
            Debug.Log("OpenVR shuts down");
            // Cleared before shutting down so any later call does nothing.
            m_needShutdown = false;

            OpenVR.Shutdown();
        }
    }
}
