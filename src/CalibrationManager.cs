/*
 * Drives an eye-calibration scene by switching its calibration, loading, error and background
 * overlay objects on and off, and records each successful calibration in an INI file through Win32
 * profile-string calls. Instance is assigned in Awake and, if still empty, looked up in the scene
 * on first access. A success callback writes an ever-calibrated flag and a timestamp under one
 * section. If the dashboard opens while the eye framework is working, the application quits with a
 * calibration exit code.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;
using ViveSR.anipal.Eye;
using ViveSR.anipal.Eye.Calibration;

public class CalibrationManager : MonoBehaviour {
    private static CalibrationManager instance;
    public static CalibrationManager Instance
    {
        get
        {
            // Returns the instance set in Awake, or else the first one found in the scene; if none
            // exists it logs and returns null, so callers must tolerate null.
            if (instance == null)
            {
                instance = FindObjectOfType<CalibrationManager>();
            }
            if (instance == null)
            {
                Debug.Log("CalibrationManager not found");
            }
            return instance;
        }
    }

    public GameObject calibration, calibrationOverlay;
    public GameObject loadingOverlay;
    public GameObject errorOverlay;
    public GameObject backgroundOverlay;

    /// <summary>
    /// Section and key names under which calibration results are stored in the INI file.
    /// </summary>
    private readonly string calibrationLogSection = "CalibrationLog";
    private readonly string everCalibratedKey = "EverCalibrated";
    private readonly string lastCalibrationDateKey = "LastCalibrationDate";
    private readonly string logFolder = "SR_Config";
    private readonly string iniFile = "SRanipalConfig.ini";

    [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);
    [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

    void Awake() {
        instance = this;
    }

    void Start() {
        // Vsync is turned off because Unity ignores targetFrameRate while vsync is on, so the 60
        // frames-per-second cap only applies after this.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;
    }

    public void CalibrationSuccessHandler() {
        WriteLastCalibratedTime();
    }
        
    private void WriteLastCalibratedTime ()
    {
        // Gives a 14-digit local timestamp, zero-padded from year to seconds on a 24-hour clock,
        // so values sort as text in time order.
        string lastCalibrationDate = DateTime.Now.ToString("yyyyMMddHHmmss");

        Debug.Log("Last calibration time: " + lastCalibrationDate);

        // The flag is written before the timestamp, each through its own call, so a failure in one
        // write is logged and does not stop the other.
        WriteIniValueString(
            calibrationLogSection,
            everCalibratedKey,
            "1",
            GetIniFilePath());
        WriteIniValueString(
            calibrationLogSection,
            lastCalibrationDateKey,
            lastCalibrationDate,
            GetIniFilePath());
    }

    private string GetIniFilePath ()
    {
        // The parent of persistentDataPath is used, so the SR_Config folder sits beside the app's
        // own data folder.
        string parentPath = Directory.GetParent(Application.persistentDataPath).FullName;
        string logDirPath = Path.Combine(parentPath, logFolder);
        string iniFilePath = Path.Combine(logDirPath, iniFile);
        return iniFilePath;
    }

    public void DashboardActivatedHandler() {
        if (SRanipal_Eye_Framework.Status == SRanipal_Eye_Framework.FrameworkStatus.WORKING)
        {
            Debug.Log("EyeCalibration is aborted because dashboard is activated.");
            // The enum starts at 2001, so this next member gives the process exit code 2002.
            Application.Quit((int)CalibrationExitCode.OPENVR_DASHBOARD_ACTIVATED);
        }
    }

    public void ShowCalibration() {
        if (calibration != null) {
            calibration.SetActive(true);
        }
    }

    public void HideCalibration() {
        if (calibration != null) {
            calibration.SetActive(false);
        }
    }

    public void ShowErrorText() {
        if (errorOverlay != null) {
            StartCoroutine(ErrorTextCoroutine());
        }
    }

    IEnumerator ErrorTextCoroutine() {
        errorOverlay.SetActive(true);
        yield return new WaitForSeconds(2f);
        errorOverlay.SetActive(false);
        // The background stays up while the loading overlay is still shown, so the loading text
        // keeps its backdrop.
        if (!loadingOverlay.activeInHierarchy) {
            HideBackground();
        }
    }

    public void HideErrorText() {
        if (errorOverlay != null) {
            errorOverlay.SetActive(false);
        }
    }

    public void ShowBackground() {
        if (backgroundOverlay != null) {
            backgroundOverlay.SetActive(true);
        }
    }

    public void HideBackground() {
        if (backgroundOverlay != null) {
            backgroundOverlay.SetActive(false);
        }
    }

    public void ShowLoadingText() {
        if (loadingOverlay != null) {
            loadingOverlay.SetActive(true);
        }
    }

    public void HideLoadingText() {
        if (loadingOverlay != null) {
            loadingOverlay.SetActive(false);
        }
    }

    private void WriteIniValueString(string section, string key, string val, string filePath) {
        try {
            bool result = WritePrivateProfileString(section, key, val, filePath);
            // Read immediately after the call because SetLastError captures the code there; any
            // nonzero code is logged even when the call returned true.
            int error = Marshal.GetLastWin32Error();
            if (error != 0) {
                Debug.Log("Write config string value: [Section=" + section + ", Key=" + key + ", Value=" + val + "] -> Result: " + result + " ; Error code: " + error);
            }
        }
        catch (Exception e) {
            Debug.Log("Write config string value exception caught: " + e);
        }
    }
}
