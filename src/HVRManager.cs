/*
 * Starts the HVR runtime when the component awakes and shuts it down after both application quit
 * and destruction have happened. Static helpers read and write boolean settings through
 * HVRClass.Settings and log failures. On a settings error the getter returns the given default,
 * but it returns false if the settings interface is missing. Shutdown sets the dashboard
 * blockIPDOverlay setting back to false before calling HVRClass.Shutdown, and m_needShutdown
 * limits this to at most once and only after a successful Init.
 */
using HVR;
using UnityEngine;

public class HVRManager : MonoBehaviour
{
    [SerializeField]
    private EHVRApplicationType m_appType = EHVRApplicationType.VRApplication_Overlay;

    private bool m_isAppQuit;
    private bool m_isDestroyed;

    /// <summary>
    /// Set only when Init reports no error and cleared during shutdown, so HVRClass.Shutdown runs
    /// at most once.
    /// </summary>
    private bool m_needShutdown;

    private void Awake()
    {
        var errorCode = EHVRErrorCode.None;

        HVRClass.Init(ref errorCode, m_appType);
        if (errorCode == EHVRErrorCode.None)
        {
            Debug.Log("HVR initialized successfully.");
            m_needShutdown = true;
        }
        else
            Debug.Log("Failed to initialize HVR.");
    }

    public static bool HVRSettingsGetBool(string section, string key, bool defaultValue)
    {
        if (HVRClass.Settings == null)
        {
            Debug.Log("HVRSettingsGetBool invalid HVRClass.Settings interface");
            // Returns false here, not defaultValue, because there is no interface to query.
            return false;
        }

        var error = EHVRSettingsError.None;
        var result = HVRClass.Settings.GetBool(section, key, ref error);

        if (error != EHVRSettingsError.None)
        {
            Debug.Log("HVRSettingsGetBool " + section + " " + key + " " + defaultValue + " " + error);
            return defaultValue;
        }

        return result;
    }

    public static bool HVRSettingsSetBool(string section, string key, bool value)
    {
        var hvrSettings = HVRClass.Settings;
        if (hvrSettings == null)
            return false;

        var error = EHVRSettingsError.None;
        hvrSettings.SetBool(section, key, value, ref error);

        if (error == EHVRSettingsError.None)
        {
            Debug.Log("HVRSettingsSetBool " + section + " " + key + " " + value + " success");
        }
        else
        {
            Debug.Log("HVRSettingsSetBool " + section + " " + key + " " + value + " " + error);
        }
        // True only when SetBool reported no error; a missing interface returns false without
        // logging.
        return error == EHVRSettingsError.None;
    }

    private void OnApplicationQuit()
    {
        m_isAppQuit = true;
        Shutdown();
    }

    private void OnDestroy()
    {
        m_isDestroyed = true;
        Shutdown();
    }

    public void Shutdown()
    {
        Shutdown(false);
    }

    public void Shutdown(bool force)
    {
        if (!force)
        {
            // Without force, shutdown waits until both OnApplicationQuit and OnDestroy have set
            // their flags, whichever of them Unity calls first.
            if (!m_isDestroyed || !m_isAppQuit)
            {
                return;
            }
        }
        if (m_needShutdown)
        {
            // 保険処理。
            HVRSettingsSetBool("hvr_dashboard", "blockIPDOverlay", false);

            Debug.Log("HVR shuts down");
            m_needShutdown = false;

            HVRClass.Shutdown();
        }
    }
}
