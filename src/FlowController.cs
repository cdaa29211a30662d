#if UNITY_STANDALONE_WIN

using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;
using ViveSR.anipal.Eye;
using ViveSR.anipal.Eye.Calibration;

public class FlowController : MonoBehaviour
{
    static FlowController instance;
    public static FlowController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(FlowController)) as FlowController;
            }
            if (instance == null)
            {
                UnityEngine.Debug.Log("CalibrationManager not found");
            }
            return instance;
        }
    }

    public OpenVRDashboardOverlay dashboardOverlay;

    public GameObject landingPage;
    public GameObject evaluationPage;
    
    public Text lastCalibratedTimeText;
    public GameObject landingPageIntroText;

    public GameObject calibration;
    public GameObject loadingOverlay;
    public GameObject errorOverlay;
    public GameObject backgroundOverlay;
    public GameObject calibrateButton;
    public GameObject disabledCalibrateButton;

    public ToggleSpriteSwap  enableToggle;

    private readonly string userConfigSection = "UserConfig";
    private readonly string enableEyeTrackingKey = "EnableEyeTracking";
    private readonly string readEULAKey = "ReadEULA";
    private readonly string acceptEULAKey = "AcceptEULA";
    private readonly string calibrationLogSection = "CalibrationLog";
    private readonly string everCalibratedKey = "EverCalibrated";
    private readonly string lastCalibrationDateKey = "LastCalibrationDate";
    private readonly string logFolder = "SR_Config";
    private readonly string iniFile = "SRanipalConfig.ini";

    void Awake()
    {
        instance = this;

    }

    void Start()
    {
        // Limit fps
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = SRanipal_SteamVRUtils.IsDashboardVisible() ? 60 : 10;

        // Add extra listener
        enableToggle.onValueChanged.AddListener(SetCalibrateButtonActive);
    }

    void Update()
    {
        UpdateLandingPageButton();
        UpdateLastCalibratedTime();
    }

    private void UpdateLandingPageButton()
    {
        int enableEyeTrackingValue = GetIniValueInt(userConfigSection, enableEyeTrackingKey, 0, GetIniFilePath());
        bool enableEyeTracking = enableEyeTrackingValue == 1;
        enableToggle.IsOn = enableEyeTracking;
    }

    public void SetCalibrateButtonActive(bool value)
    {
        calibrateButton.SetActive(value);
        disabledCalibrateButton.SetActive(!value);
    }

    [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern bool WritePrivateProfileString(String section, String key, String val, String filePath);

    [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern int GetPrivateProfileString(String section, String key, String def, StringBuilder retVal, int size, String filePath);

    [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern int GetPrivateProfileInt(String section, String key, int def, String filePath);

    public void EnableToggleClickHandler()
    {
        if (!enableToggle.IsOn)
        {
            int acceptEULA = GetIniValueInt(userConfigSection, acceptEULAKey, 0, GetIniFilePath());
            if (acceptEULA == 0)
            {
                UnityEngine.Debug.Log("Haven't accepted EULA yet. Try launching EyeEULA.");
                TryLaunchEyeEULA();
                return;
            }

            string enableValue = "1";
            WriteIniValueString(userConfigSection, enableEyeTrackingKey, enableValue, GetIniFilePath());
            UnityEngine.Debug.Log("Use Eye tracking toggle is ON.");
            enableToggle.IsOn = true;
        }
        else
        {
            string disableValue = "0";
            WriteIniValueString(userConfigSection, enableEyeTrackingKey, disableValue, GetIniFilePath());
            UnityEngine.Debug.Log("Use Eye tracking toggle is OFF.");
            enableToggle.IsOn = false;
        }
    }

    public void CalibrateButtonClickHandler()
    {
        DisableDashboardInput();
        ShowBackground();
        ShowLoadingText();
        SRanipal_Eye_Framework.Instance.StartFramework();
        HideLoadingText();
        if (SRanipal_Eye_Framework.Status == SRanipal_Eye_Framework.FrameworkStatus.WORKING)
        {
            ShowCalibration();
        }
        else
        {
            ShowErrorText();
        }
    }

    public void TryLaunchEyeEULA()
    {
        Process[] localByName = Process.GetProcessesByName("EyeEULA");
        foreach (Process process in localByName) process.Dispose();
        if (localByName.Length == 0)
        {
            string eulaPath = Path.Combine(Directory.GetParent(Directory.GetParent(Application.dataPath).FullName).FullName, "eye_eula/EyeEULA.exe");
            if (File.Exists(eulaPath))
            {
                Process myNewProcess = new Process();
                myNewProcess.StartInfo.FileName = eulaPath;
                myNewProcess.StartInfo.Arguments = "-batchmode";
                myNewProcess.Start();
                myNewProcess.Dispose();
            }
        }
    }

    public void WriteLastCalibratedTime()
    {
        string now = DateTime.Now.ToString("yyyyMMddHHmmss");
        UnityEngine.Debug.Log("Last calibration time: " + now);
        WriteIniValueString(calibrationLogSection, everCalibratedKey, "1", GetIniFilePath());
        WriteIniValueString(calibrationLogSection, lastCalibrationDateKey, now, GetIniFilePath());
    }

    private void UpdateLastCalibratedTime()
    {
        int everCalibratedInt = GetIniValueInt(calibrationLogSection, everCalibratedKey, 0, GetIniFilePath());
        if (everCalibratedInt == 0)
        {
            landingPageIntroText.SetActive(true);
            lastCalibratedTimeText.text = "";
            return;
        }

        landingPageIntroText.SetActive(false);

        StringBuilder stringBuilder = new StringBuilder(256);

        GetIniValueString(calibrationLogSection, lastCalibrationDateKey, "", stringBuilder, 256, GetIniFilePath());
        DateTime lastCalDate = DateTime.ParseExact(stringBuilder.ToString(), format: "yyyyMMddHHmmss", provider: null);
        TimeSpan timeDifference = DateTime.Now.Subtract(lastCalDate);

        lastCalibratedTimeText.text = Localization.data.eye_dashboard_landing_last_calibration + ":\n";
        if (timeDifference.Days > 7)
        {
            System.Globalization.CultureInfo currentCultureInfo = Localization.GetCultureInfo();
            lastCalibratedTimeText.text += lastCalDate.ToString("g", currentCultureInfo);
        }
        else if (timeDifference.Days <= 7 && timeDifference.Days >= 1)
        {
            lastCalibratedTimeText.text += Localization.data.eye_dashboard_landing_time_prefix;
            lastCalibratedTimeText.text += (timeDifference.Days == 1) ? timeDifference.Days + Localization.data.eye_dashboard_landing_day_ago : timeDifference.Days + Localization.data.eye_dashboard_landing_days_ago;
        }
        else if (timeDifference.Days < 1 && timeDifference.Hours >= 1)
        {
            lastCalibratedTimeText.text += Localization.data.eye_dashboard_landing_time_prefix;
            lastCalibratedTimeText.text += (timeDifference.Hours == 1) ? timeDifference.Hours + Localization.data.eye_dashboard_landing_hour_ago : timeDifference.Hours + Localization.data.eye_dashboard_landing_hours_ago;
        }
        else if (timeDifference.Hours < 1)
        {
            lastCalibratedTimeText.text += Localization.data.eye_dashboard_landing_time_prefix;
            lastCalibratedTimeText.text += timeDifference.Minutes <= 1 ? "1" +  Localization.data.eye_dashboard_landing_minute_ago : timeDifference.Minutes + Localization.data.eye_dashboard_landing_minutes_ago;
        }
    }

    private string GetIniFilePath()
    {
        return Path.Combine(Path.Combine(Directory.GetParent(Application.persistentDataPath).FullName, logFolder), iniFile);
    }

    public void CalibrationSuccessHandler()
    {
        StartCoroutine(CalibrationSuccessCoroutine());
    }

    IEnumerator CalibrationSuccessCoroutine()
    {
        ShowEvaluationPage();
        yield return null;            // Wait a frame to make sure the layout is updated when calculating fit height
        yield return null;
        HideCalibration();
        HideBackground();
    }

    public void CalibrationFailedHandler()
    {
        StartCoroutine(CalibrationFailedCoroutine());
    }

    IEnumerator CalibrationFailedCoroutine()
    {
        ShowLandingPage();
        yield return null;            // Wait a frame to make sure the layout is updated when calculating fit height
        yield return null;
        SRanipal_Eye_Framework.Instance.StopFramework();
        HideCalibration();
        HideBackground();
    }

    public void EvaluationPageCloseHandler()
    {
        EnableDashboardInput();
        SRanipal_Eye_Framework.Instance.StopFramework();
        landingPage.SetActive(true);
        evaluationPage.SetActive(false);
    }

    public void DashboardActivatedHandler()
    {
        Application.targetFrameRate = 60;
    }

    public void DashboardDeactivatedHandler()
    {
        if (SRanipal_Eye_Framework.Status == SRanipal_Eye_Framework.FrameworkStatus.WORKING)
        {
            SRanipal_Eye_Framework.Instance.StopFramework();
            if (calibration.activeInHierarchy)
            {
                // In collection process, abort and show LandingPage
                UnityEngine.Debug.Log("Eye calibration process is aborted.");
                HideBackground();
                HideCalibration();
                ShowLandingPage();
            }
            else
            {
                UnityEngine.Debug.Log("Evaluation page is closed.");
                Application.targetFrameRate = 10;
            }
        }
        
        else if(SRanipal_Eye_Framework.Status == SRanipal_Eye_Framework.FrameworkStatus.START)
        {
            Application.targetFrameRate = 60;
        }
        else if (SRanipal_Eye_Framework.Status == SRanipal_Eye_Framework.FrameworkStatus.STOP
            || SRanipal_Eye_Framework.Status == SRanipal_Eye_Framework.FrameworkStatus.ERROR)
        {
            Application.targetFrameRate = 10;
            HideBackground();
            HideLoadingText();
            HideCalibration();
            HideErrorText();
        }

        EnableDashboardInput();
        landingPage.SetActive(true);
        evaluationPage.SetActive(false);
    }
    #region HELPER
    int GetIniValueInt(string section, string key, int def, string filePath)
    {
        int ret = 0;
        try
        {
            ret = GetPrivateProfileInt(section, key, def, filePath);
            int errorCode = Marshal.GetLastWin32Error();
            if (errorCode != 0)
            {
                UnityEngine.Debug.Log("Get config int value: [Section=" + section + ", Key=" + key + ", Path=" + filePath + "] -> Result: " + ret + " ; Error code: " + errorCode);
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("Get config int value exception caught: " + e.ToString());
        }
        return ret;

    }

    void GetIniValueString(string section, string key, string def, StringBuilder retVal, int size, string filePath)
    {
        try
        {
            GetPrivateProfileString(section, key, def, retVal, size, filePath);
            int errorCode = Marshal.GetLastWin32Error();
            if (errorCode != 0)
            {
                UnityEngine.Debug.Log("Get config string value: [Section=" + section + ", Key=" + key + ", Path=" + filePath + "] -> Result: " + retVal.ToString() + " ; Error code: " + errorCode);
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("Get config string value exception caught: " + e.ToString());
        }
    }

    void WriteIniValueString(string section, string key, string val, string filePath)
    {
        try
        {
            bool ret = WritePrivateProfileString(section, key, val, filePath);
            int errorCode = Marshal.GetLastWin32Error();
            if (errorCode != 0)
            {
                UnityEngine.Debug.Log("Write config string value: [Section=" + section + ", Key=" + key + ", Path=" + filePath + ", Value=" + val + "] -> Result: " + ret + " ; Error code: " + errorCode);
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("Write config string value exception caught: " + e.ToString());
        }
    }

    public void EnableDashboardInput()
    {
        dashboardOverlay.SetInputMethod(Valve.VR.VROverlayInputMethod.Mouse);
    }

    public void DisableDashboardInput()
    {
        dashboardOverlay.SetInputMethod(Valve.VR.VROverlayInputMethod.None);
    }
    #endregion
    #region Dashboard Methods
    public void ShowLandingPage()
    {
        EnableDashboardInput();
        landingPage.SetActive(true);
        evaluationPage.SetActive(false);
        OpenVR.Overlay.ShowDashboard("vive.pro.eye.calibration.dashboard");
    }

    public void ShowEvaluationPage()
    {
        EnableDashboardInput();
        landingPage.SetActive(false);
        evaluationPage.SetActive(true);
        OpenVR.Overlay.ShowDashboard("vive.pro.eye.calibration.dashboard");
    }

    public void ShowCalibration()
    {
        if (calibration != null)
        {
            calibration.SetActive(true);
        }
    }

    public void HideCalibration()
    {
        if (calibration != null)
        {
            calibration.SetActive(false);
        }
    }

    public void ShowErrorText()
    {
        if (errorOverlay != null)
        {
            StartCoroutine(ErrorTextCoroutine());
        }
    }

    IEnumerator ErrorTextCoroutine()
    {

        errorOverlay.SetActive(true);
        yield return new WaitForSeconds(2f);
        errorOverlay.SetActive(false);
        if (!loadingOverlay.activeInHierarchy)
        {
            HideBackground();
        }
        ShowLandingPage();
    }

    public void HideErrorText()
    {
        if (errorOverlay != null)
        {
            errorOverlay.SetActive(false);
        }
    }

    public void ShowBackground()
    {
        if (backgroundOverlay != null)
        {
            backgroundOverlay.SetActive(true);
        }
    }

    public void HideBackground()
    {
        if (backgroundOverlay != null)
        {
            backgroundOverlay.SetActive(false);
        }
    }

    public void ShowLoadingText()
    {
        if (loadingOverlay != null)
        {
            loadingOverlay.SetActive(true);
        }
    }

    public void HideLoadingText()
    {
        if (loadingOverlay != null)
        {
            loadingOverlay.SetActive(false);
        }
    }
    #endregion
}
#endif
