/*
 * xUnit tests, one per numbered job, that drive the program through helpers inherited from
 * Harness. Most start the program with Build, BuildAndOpen, Calibrate or StartCalibration,
 * sometimes after seeding the ini text with Ini. They then advance frames or simulated time and
 * act through pointer positions, clicks, key presses or a set gaze direction. Each test then reads
 * the outcome back from the stubbed VR runtime, the HVR settings store, the ini text, Application
 * and the scene objects. Job12 and Job13 instead wire single components to bare GameObjects and
 * call their methods directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Valve.VR;
using HVR;
using Vive.Plugin.SR;
using ViveSR.anipal.Eye;
using ViveSR.anipal.Eye.Calibration;
using Xunit;

/// <summary>One short test a job, numbered as in the project's list of jobs.</summary>
public class JobTests : Harness
{
    [Fact]
    public void Job01_StartsWithSteamVRAndShutsDownWhenItQuits()
    {
        Build();
        Assert.NotNull(OpenVR.System);
        Assert.NotNull(HVRClass.Settings);
        HVRClass.Store["hvr_dashboard/blockIPDOverlay"] = true;
        // These two lines put the settings flag and the system IPD overlay into the state that
        // calibration leaves them in (see Job08). The checks after quitting can then show that
        // shutdown puts both back.
        VRRuntime.Find(VRRuntime.SystemIpdOverlayKey).alpha = 0f;

        VRRuntime.Quit();
        // The checks run after one frame, so they also cover whatever work Quit leaves for the
        // next frame.
        Frames(1);

        Assert.True(Application.isQuitting);
        Assert.Equal(0, Application.quitCode);
        Assert.Null(OpenVR.System);
        Assert.Null(HVRClass.Settings);
        Assert.False(HVRClass.Store["hvr_dashboard/blockIPDOverlay"]);
        Assert.Equal(1f, VRRuntime.Find(VRRuntime.SystemIpdOverlayKey).alpha);
    }

    [Fact]
    public void Job02_DashboardOverlayIsCreatedFedEachFrameAndDestroyedWhenDisabled()
    {
        Build();
        VRRuntime.Overlay overlay = VRRuntime.Find(Scene.DashboardKey);
        Assert.Equal("Eye Tracking", overlay.name);
        Assert.NotNull(overlay.thumbnail);
        Assert.Equal(0.75f, overlay.mouseScale.v1);
        Assert.Equal(VROverlayInputMethod.Mouse, overlay.inputMethod);

        // The counts are taken as they stand after Build, so the check is relative. Three frames
        // must add exactly three submits to the main overlay and three to its thumbnail, one each
        // per frame.
        int main = overlay.textureSubmits, thumbnail = overlay.thumbnail.textureSubmits;
        Frames(3);
        Assert.Equal(main + 3, overlay.textureSubmits);
        Assert.Equal(thumbnail + 3, overlay.thumbnail.textureSubmits);

        // No frame runs between deactivating the object and the check, so the runtime must drop
        // the dashboard overlay at once.
        Scene.Overlay.gameObject.SetActive(false);
        Assert.Null(VRRuntime.Find(Scene.DashboardKey));
    }

    [Fact]
    public void Job03_PointerEntersExitsAndClicksPointerUIControls()
    {
        Ini("[UserConfig]|AcceptEULA=1|");
        BuildAndOpen();
        UnityEngine.UI.Button toggle = Scene.Toggle.GetComponent<UnityEngine.UI.Button>();

        Point(toggle);
        Assert.Equal(toggle.colors.highlightedColor, toggle.targetGraphic.color);
        // The point (0.9, 0.05) lies off the toggle, so moving there must undo the highlight that
        // pointing at it set.
        Point(new Vector2(0.9f, 0.05f));
        Assert.Equal(toggle.colors.normalColor, toggle.targetGraphic.color);

        // The ini seeded above has no EnableEyeTracking entry, so this click must write it as on.
        Click(toggle);
        Assert.Contains("EnableEyeTracking=1", IniText);
    }

    [Fact]
    public void Job04_DashboardSetsTheFrameRateAndClosingItClosesTheEvaluationPage()
    {
        Calibrate();
        Assert.Equal(60, Application.targetFrameRate);

        // One frame after the dashboard closes, the frame rate must fall from 60 to 10. The
        // evaluation page must also give way to the landing page, and the eye framework must stop.
        VRRuntime.CloseDashboard();
        Frames(1);

        Assert.Equal(10, Application.targetFrameRate);
        Assert.True(Scene.LandingPage.activeSelf);
        Assert.False(Scene.EvaluationPage.activeSelf);
        Assert.Equal(SRanipal_Eye_Framework.FrameworkStatus.STOP, SRanipal_Eye_Framework.Status);
    }

    [Fact]
    public void Job05_ToggleFollowsTheIniAndAClickTurnsEyeTrackingOffAndOn()
    {
        Ini("[UserConfig]|EnableEyeTracking=1|AcceptEULA=1|");
        BuildAndOpen();
        // With EnableEyeTracking=1 in the ini, the toggle starts on, shows its on sprite, and
        // shows the working calibrate button instead of the disabled one.
        Assert.True(Scene.Toggle.IsOn);
        Assert.Same(Scene.Toggle.onSprite, Scene.Toggle.targetImage.sprite);
        Assert.True(Scene.CalibrateButton.gameObject.activeSelf);
        Assert.False(Scene.DisabledCalibrateButton.activeSelf);

        // Each click flips the setting in the ini and swaps which calibrate button is shown. The
        // second click restores the starting state.
        Click(Scene.Toggle);
        Assert.Contains("EnableEyeTracking=0", IniText);
        Assert.False(Scene.Toggle.IsOn);
        Assert.False(Scene.CalibrateButton.gameObject.activeSelf);
        Assert.True(Scene.DisabledCalibrateButton.activeSelf);

        Click(Scene.Toggle);
        Assert.Contains("EnableEyeTracking=1", IniText);
        Assert.True(Scene.Toggle.IsOn);
    }

    [Theory]
    [InlineData(-1, null)]
    [InlineData(0, "1 minute ago")]
    [InlineData(30, "30 minutes ago")]
    [InlineData(3 * 60, "3 hours ago")]
    [InlineData(2 * 24 * 60, "2 days ago")]
    [InlineData(8 * 24 * 60, "date")]
    public void Job06_LastCalibrationTimeOnTheLandingPage(int minutesAgo, string expected)
    {
        // The extra 0.2 minutes (12 seconds) puts the stored time just past the whole count. For
        // example, 30 becomes 30 minutes 12 seconds ago and must read "30 minutes ago", while 0
        // becomes 12 seconds ago and must read "1 minute ago". With -1, no log is written at all.
        DateTime when = DateTime.Now.AddMinutes(-minutesAgo - 0.2);
        if (minutesAgo >= 0)
            Ini("[CalibrationLog]|EverCalibrated=1|LastCalibrationDate=" + when.ToString("yyyyMMddHHmmss") + "|");
        Build();

        // The intro text shows only in the -1 case, when the ini holds no calibration log.
        Assert.Equal(minutesAgo < 0, Scene.LandingPageIntroText.activeSelf);
        if (expected == "date")
            expected = DateTime.ParseExact(when.ToString("yyyyMMddHHmmss"), "yyyyMMddHHmmss", null).ToString("g", System.Globalization.CultureInfo.GetCultureInfo("en-US"));
        Assert.Equal(expected == null ? "" : "Last calibration:\n" + expected, Scene.LastCalibratedText.text);
    }

    [Fact]
    public void Job07_TextsAndDatesFollowTheSteamLanguage()
    {
        DateTime when = DateTime.Now.AddDays(-8);
        Ini("[CalibrationLog]|EverCalibrated=1|LastCalibrationDate=" + when.ToString("yyyyMMddHHmmss") + "|");
        // Only Build runs under the German Steam language, so the labels, the hint and the date
        // format must all be fixed while the scene is built.
        WithSteamLanguage("german", () => Build());

        Assert.Equal("KALIBRIEREN", Scene.CalibrateLabel.text);
        Assert.Equal("Folgen Sie dem Punkt.", Scene.Visualizer.hint.GetComponent<UnityEngine.UI.Text>().text);
        // The date uses the "de" culture with the same "g" pattern, which is why it differs from
        // the en-US form in Job06.
        string date = DateTime.ParseExact(when.ToString("yyyyMMddHHmmss"), "yyyyMMddHHmmss", null).ToString("g", System.Globalization.CultureInfo.GetCultureInfo("de"));
        Assert.Equal("Letzte Kalibrierung:\n" + date, Scene.LastCalibratedText.text);
    }

    [Fact]
    public void Job08_CalibrationRunsThroughEveryStepAndWritesTheLog()
    {
        StartCalibration();
        Frames(1);
        Assert.True(Scene.Calibration.activeSelf);
        Assert.True(HVRClass.Store["hvr_dashboard/blockIPDOverlay"]);
        // While calibration runs, the settings flag is set, the system IPD overlay is hidden, and
        // the dashboard takes no mouse input. The last lines of the test check that all of these
        // are put back.
        Assert.Equal(0f, VRRuntime.Find(VRRuntime.SystemIpdOverlayKey).alpha);
        Assert.Equal(VROverlayInputMethod.None, VRRuntime.Find(Scene.DashboardKey).inputMethod);

        // The waits follow the steps in order: the position guide goes away, the instruction board
        // appears, success shows, and finally the evaluation page replaces the calibration. Each
        // wait passes its own limit to RunUntil, with the success step given the longest at 30.
        Assert.True(RunUntil(() => !Scene.Visualizer.posGuide.activeSelf, 10f));
        Assert.True(RunUntil(() => Scene.Visualizer.instructionBoard.activeSelf, 10f));
        Assert.True(RunUntil(() => Scene.Visualizer.success.activeSelf, 30f));
        Assert.True(RunUntil(() => Scene.EvaluationPage.activeSelf && !Scene.Calibration.activeSelf, 10f));

        Assert.True(EyeTracker.Calibrated);
        // \d{14} matches a timestamp in the fourteen-digit yyyyMMddHHmmss form that Job06 seeds by
        // hand.
        Assert.Matches(@"\[CalibrationLog\]\nEverCalibrated=1\nLastCalibrationDate=\d{14}", IniText);
        Assert.False(HVRClass.Store["hvr_dashboard/blockIPDOverlay"]);
        Assert.False(Scene.BackgroundOverlay.activeSelf);
        Assert.Equal(VROverlayInputMethod.Mouse, VRRuntime.Find(Scene.DashboardKey).inputMethod);
    }

    [Fact]
    public void Job09_GazeLightsUpDotsAndCloseReturnsToTheLandingPage()
    {
        Calibrate();
        UnityEngine.UI.Selectable dot = Scene.Dots[0];

        // Gaze is aimed at the first dot's position, and one frame lets the program act on it.
        // Only that dot may then be highlighted.
        EyeTracker.GazeDirection = Scene.GazeAt(Scene.UV(dot));
        Frames(1);
        Assert.Equal(dot.colors.highlightedColor, dot.targetGraphic.color);
        Assert.Equal(dot.colors.normalColor, Scene.Dots[1].targetGraphic.color);

        // Moving the gaze to the second dot must return the first dot to its normal colour.
        EyeTracker.GazeDirection = Scene.GazeAt(Scene.UV(Scene.Dots[1]));
        Frames(1);
        Assert.Equal(dot.colors.normalColor, dot.targetGraphic.color);

        // Closing from the evaluation page must do what closing the dashboard does in Job04: show
        // the landing page and stop the framework.
        Click(Scene.CloseButton);
        Assert.True(Scene.LandingPage.activeSelf);
        Assert.False(Scene.EvaluationPage.activeSelf);
        Assert.Equal(SRanipal_Eye_Framework.FrameworkStatus.STOP, SRanipal_Eye_Framework.Status);
    }

    [Fact]
    public void Job10_ButtonLabelChangesColourOnHover()
    {
        Ini("[UserConfig]|EnableEyeTracking=1|");
        BuildAndOpen();
        TextColorTransition transition = Scene.CalibrateLabel.GetComponent<TextColorTransition>();

        // Hovering the button recolours its label through the label's TextColorTransition, not
        // through the button's own tint. Moving to the point off the button restores the label's
        // normal colour.
        Point(Scene.CalibrateButton);
        Assert.Equal(transition.highlightedColor, Scene.CalibrateLabel.color);
        Point(new Vector2(0.9f, 0.05f));
        Assert.Equal(transition.normalColor, Scene.CalibrateLabel.color);
    }

    [Fact]
    public void Job12_CalibrationManagerQuitsOnDashboardAndWritesTheLog()
    {
        GameObject calibration = new GameObject("Calibration"), loading = new GameObject("Loading");
        GameObject error = new GameObject("Error"), background = new GameObject("Background");
        // The loading object starts inactive, while the calibration, error and background objects
        // start active, so each check below shows that a method changed that object.
        loading.SetActive(false);
        CalibrationManager manager = new GameObject("CalibrationManager").AddComponent<CalibrationManager>();
        manager.calibration = calibration;
        manager.loadingOverlay = loading;
        manager.errorOverlay = error;
        manager.backgroundOverlay = background;
        Application.companyName = Scene.CompanyName;
        Frames(1);

        manager.HideCalibration();
        Assert.False(calibration.activeSelf);
        manager.ShowErrorText();
        Assert.True(error.activeSelf);
        // After ShowErrorText, letting 2.1 seconds pass must hide both the error object and the
        // background.
        Run(2.1f);
        Assert.False(error.activeSelf);
        Assert.False(background.activeSelf);

        manager.CalibrationSuccessHandler();
        Assert.Contains("EverCalibrated=1", IniText);

        // While no eye framework has been started, the dashboard handler must not quit. Once one
        // runs, the same call quits with code 2002 after one frame.
        manager.DashboardActivatedHandler();
        Assert.False(Application.isQuitting);
        new GameObject("Framework").AddComponent<SRanipal_Eye_Framework>().StartFramework();
        manager.DashboardActivatedHandler();
        Frames(1);
        Assert.Equal(2002, Application.quitCode);
    }

    [Fact]
    public void Job13_TestEnablesAndDisablesCalibrationWithItsOverlays()
    {
        GameObject go = new GameObject("Test");
        Test test = go.AddComponent<Test>();
        test.calibration = new GameObject("Calibration");
        test.calibration.SetActive(false);
        // Both overlays sit on one object and start disabled, next to an inactive calibration
        // object. Each call must therefore switch the calibration object and every overlay in the
        // list.
        test.overlays = new List<ViveSR_Experience_Overlay> { go.AddComponent<ViveSR_Experience_Overlay>(), go.AddComponent<ViveSR_Experience_Overlay>() };
        test.overlays.ForEach(o => o.enabled = false);

        test.EnableCalibration();
        Assert.True(test.calibration.activeSelf);
        Assert.All(test.overlays, o => Assert.True(o.enabled));

        test.DisableCalibration();
        Assert.False(test.calibration.activeSelf);
        Assert.All(test.overlays, o => Assert.False(o.enabled));
    }

    [Fact]
    public void Job14_SpaceTurnsEyeTrackingOffAndZeroTurnsItOn()
    {
        Build();

        // Each key takes effect over one frame: Space turns eye tracking off and the 0 key turns
        // it back on.
        Input.PressKey(KeyCode.Space);
        Frames(1);
        Assert.False(EyeTracker.TrackingEnabled);

        Input.PressKey(KeyCode.Alpha0);
        Frames(1);
        Assert.True(EyeTracker.TrackingEnabled);
    }

    [Fact]
    public void Job15_DebugLogCarriesATimestamp()
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        // Console output is captured for the one call and restored in finally, so a throwing
        // Debug.Log cannot leave later tests writing into this StringWriter.
        Console.SetOut(output);
        try
        {
            // The global:: qualifier sends the call to the Debug class in the global namespace.
            global::Debug.Log("hello");
        }
        finally
        {
            Console.SetOut(console);
        }
        // The output must be exactly one line: a bracketed yyyy-MM-dd HH:mm:ss stamp, a space and
        // the message, ending in a newline with an optional carriage return.
        Assert.Matches(@"^\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\] hello\r?\n$", output.ToString());
    }
}
