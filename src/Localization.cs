#if UNITY_STANDALONE_WIN

using System;
using UnityEngine;
using UnityEngine.UI;
using Microsoft.Win32;

public class Localization : MonoBehaviour
{
    public Text landingDirection;
    public Text landingCalibrateButtonLabel;
    public Text landingDisabledCalibrateButtonLabel;
    public Text landingEnableToggleLabel;

    [Space]
    public Text testTitle;
    public Text testDirection;
    public Text testCloseButtonLabel;

    [Space]
    public Text calibrationLoading;
    public Text calibrationInitFailed;
    public Text calibrationHmdDirection;
    public Text calibrationIpdDirection;
    public Text calibrationCollectPointDirection;
    public Text calibrationSuccess;
    public Text calibrationFailed;

    static CountryCode countryCode;

    public static LocalizationData data { get; set; }

    void Awake()
    {
        data = new LocalizationData();
        countryCode = GetCountryCode(GetSteamClientLanguage());
        LoadLocalizationData(countryCode);

        SetLocalizationData(countryCode);
    }

    public static System.Globalization.CultureInfo GetCultureInfo() {
        if (String.IsNullOrEmpty(countryCode.culture))
            return System.Globalization.CultureInfo.GetCultureInfo("en-US");
        else
            return System.Globalization.CultureInfo.GetCultureInfo(countryCode.culture);
    }

    private void SetLocalizationData(CountryCode code) {
        System.Globalization.CultureInfo currentCultureInfo = GetCultureInfo();

        // Landing page
        landingDirection.text = data.eye_dashboard_landing_direction;
        landingCalibrateButtonLabel.text = data.eye_dashboard_landing_calibrate_button_label.ToUpper(currentCultureInfo);
        landingDisabledCalibrateButtonLabel.text = data.eye_dashboard_landing_calibrate_button_label.ToUpper(currentCultureInfo);
        landingEnableToggleLabel.text = data.eye_dashboard_landing_enable_toggle_label;

        // Test page
        testTitle.text = data.eye_dashboard_test_title;
        testDirection.text = data.eye_dashboard_test_direction;
        testCloseButtonLabel.text = data.eye_dashboard_test_close_button_label.ToUpper(currentCultureInfo);

        // Calibration
        calibrationLoading.text = data.eye_calibration_loading;
        calibrationInitFailed.text = data.eye_calibration_initialization_failed;
        calibrationHmdDirection.text = data.eye_calibration_hmd_direction;
        calibrationIpdDirection.text = data.eye_calibration_ipd_direction;
        calibrationCollectPointDirection.text = data.eye_calibration_collect_point_direction;
        calibrationSuccess.text = data.eye_calibration_success;
        calibrationFailed.text = data.eye_calibration_failed;
    }

    public class LocalizationData
    {
        // Landing page
        public string eye_dashboard_landing_direction;
        public string eye_dashboard_landing_last_calibration;
        public string eye_dashboard_landing_time_prefix;
        public string eye_dashboard_landing_day_ago;
        public string eye_dashboard_landing_days_ago;
        public string eye_dashboard_landing_hour_ago;
        public string eye_dashboard_landing_hours_ago;
        public string eye_dashboard_landing_minute_ago;
        public string eye_dashboard_landing_minutes_ago;
        public string eye_dashboard_landing_calibrate_button_label;
        public string eye_dashboard_landing_enable_toggle_label;

        // Test page
        public string eye_dashboard_test_button_label;
        public string eye_dashboard_test_title;
        public string eye_dashboard_test_direction;
        public string eye_dashboard_test_close_button_label;

        // Calibration
        public string eye_calibration_loading;
        public string eye_calibration_initialization_failed;
        public string eye_calibration_hmd_direction;
        public string eye_calibration_ipd_direction;
        public string eye_calibration_collect_point_direction;
        public string eye_calibration_success;
        public string eye_calibration_failed;

        // EyeEULA
        public string eye_eula_title;
        public string eye_eula_direction;
        public string eye_eula_learn_more;
        public string eye_eula_learn_more_in_browser;
        public string eye_eula_learn_checkbox_label;
        public string eye_eula_learn_later;
        public string eye_eula_learn_calibrate_now;
    }

    public struct CountryCode
    {
        public string localization;
        public string culture;
    }


    static void LoadLocalizationData(CountryCode code)
    {
        TextAsset jsonFile = Resources.Load<TextAsset>("Localization/" + code.localization);
        
        // return with English string if target language file not existed
        if (jsonFile == null)
        {
            jsonFile = Resources.Load<TextAsset>("Localization/en");
            if (jsonFile == null)
            {
                LoadDefaultEnglishStrings();
                UnityEngine.Debug.Log("[Localization] Load default strings.");
                return;
            }
        }

        data = JsonUtility.FromJson<LocalizationData>(jsonFile.text);

    }

    static CountryCode GetCountryCode(string language)
    {
        CountryCode tempCode = new CountryCode();
        switch (language)
        {
            case "tchinese":
                tempCode.localization = "zh-TW";
                tempCode.culture = "zh-TW";
                break;
            case "schinese":
                tempCode.localization = "zh-CN";
                tempCode.culture = "zh-CN";
                break;
            case "czech":
                tempCode.localization = "cs";
                tempCode.culture = "cs";
                break;
            case "danish":
                tempCode.localization = "da";
                tempCode.culture = "da";
                break;
            case "german":
                tempCode.localization = "de";
                tempCode.culture = "de";
                break;
            case "latam":
                tempCode.localization = "es-US";
                tempCode.culture = "es-US";
                break;
            case "spanish":
                tempCode.localization = "es";
                tempCode.culture = "es";
                break;
            case "finnish":
                tempCode.localization = "fi";
                tempCode.culture = "fi";
                break;
            case "french":
                tempCode.localization = "fr";
                tempCode.culture = "fr";
                break;
            case "italian":
                tempCode.localization = "it";
                tempCode.culture = "it";
                break;
            case "japanese":
                tempCode.localization = "ja";
                tempCode.culture = "ja";
                break;
            case "koreana":
                tempCode.localization = "ko";
                tempCode.culture = "ko";
                break;
            case "dutch":
                tempCode.localization = "nl";
                tempCode.culture = "nl";
                break;
            case "norwegian":
                tempCode.localization = "nb";
                tempCode.culture = "nb";
                break;
            case "polish":
                tempCode.localization = "pl";
                tempCode.culture = "pl";
                break;
            case "russian":
                tempCode.localization = "ru";
                tempCode.culture = "ru";
                break;
            case "swedish":
                tempCode.localization = "sv";
                tempCode.culture = "sv";
                break;
            case "english": // Explicitly map 'english' case.
            default:
                tempCode.localization = "en";
                tempCode.culture = "en-US";
                break;
        }
        return tempCode;
    }

    static string GetSteamClientLanguage()
    {
        RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam");
        if (key == null)
        {
            return string.Empty;
        }
        var value = key.GetValue("Language");
        key.Close();
        if (value == null)
        {
            return string.Empty;
        }
        return value.ToString();
    }

    static void LoadDefaultEnglishStrings()
    {
        data.eye_dashboard_landing_direction = "Eye tracking opens new possibilities in VR. Set up and calibrate now for a powerful, immersive experience.";
        data.eye_dashboard_landing_last_calibration = "Last calibration";
        data.eye_dashboard_landing_time_prefix = "";
        data.eye_dashboard_landing_day_ago = " day ago";
        data.eye_dashboard_landing_days_ago = " days ago";
        data.eye_dashboard_landing_hour_ago = " hour ago";
        data.eye_dashboard_landing_hours_ago = " hours ago";
        data.eye_dashboard_landing_minute_ago = " minute ago";
        data.eye_dashboard_landing_minutes_ago = " minutes ago";
        data.eye_dashboard_landing_calibrate_button_label = "Calibrate";
        data.eye_dashboard_landing_enable_toggle_label = "Use Eye Tracking";

        data.eye_dashboard_test_button_label = "Test";
        data.eye_dashboard_test_title = "Let's try";
        data.eye_dashboard_test_direction = "Focus on any dot to see if you can light it up.";
        data.eye_dashboard_test_close_button_label = "Close";

        data.eye_calibration_loading = "Loading...";
        data.eye_calibration_initialization_failed = "Initialization failed!";
        data.eye_calibration_hmd_direction = "Adjust your headset up and down to fit in the frame.";
        data.eye_calibration_ipd_direction = "Rotate IPD knob until it matches the box.";
        data.eye_calibration_collect_point_direction = "Follow the dot.";
        data.eye_calibration_success = "Calibration successful!";
        data.eye_calibration_failed = "Calibration failed!";

        data.eye_eula_title = "VIVE Eye Tracking";
        data.eye_eula_direction = "This software contains eye tracking technology. This technology lets you use your eyes to control or interact with the apps you use. A series of photographic images are taken and each eye image is instantly used to derive data such as the direction you are looking in, what you are looking at, pupil size, and eye openness. This eye tracking data (but not eye images themselves) may be used by other applications or services to interact with you. We do not allow use of the eye images to identify you on their own. The actual image of your eyes is not permanently stored or sent from your device. You can configure eye tracking at any time by pressing the System button on your controller, then choosing VIVE Pro Eye from the Steam Dashboard.";
        data.eye_eula_learn_more = "Learn more";
        data.eye_eula_learn_more_in_browser = "Learn more in browser.";
        data.eye_eula_learn_checkbox_label = "Yes, I would like to turn on VIVE Eye Tracking.";
        data.eye_eula_learn_later = "Later";
        data.eye_eula_learn_calibrate_now = "Calibrate now";

        return;
    }
}
#endif
