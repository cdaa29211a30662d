/*
 * Exercises the calibration visualizer, landing page and dashboard overlay through a shared
 * Harness. Each test builds the scene and advances simulated time with Run, Frames and RunUntil.
 * It feeds four pupil coordinates through Eyes and sets runtime state on EyeTracker and VRRuntime.
 * It then checks which GameObjects are active and what the ini text holds. Timing checks bracket a
 * threshold by asserting just before and just after it, so they pin delay lengths and not only end
 * states.
 */
using System.IO;
using HVR;
using UnityEngine;
using Valve.VR;
using ViveSR.anipal.Eye;
using ViveSR.anipal.Eye.Calibration;
using Xunit;

/// <summary>The rules and branches that the jobs rest on, grouped by part.</summary>
public class CalibrationRuleTests : Harness
{
    /// <summary>
    /// Read through Scene on every access, so it follows whatever visualizer the current build
    /// holds.
    /// </summary>
    SRanipal_CalibrationVisualizer V { get { return Scene.Visualizer; } }

    [Fact]
    public void HeadsetPositionOutsideTheBandShowsItsArrowAfterTheDebounce()
    {
        StartCalibration();
        Eyes(0.5f, 0.8f, 0.5f, 0.8f);
        // At 0.3 s the arrow is still hidden and by 0.5 s it shows, so the debounce ends between
        // those two times.
        Run(0.3f);
        Assert.False(V.arrowDown.activeSelf);
        Run(0.2f);
        Assert.True(V.arrowDown.activeSelf);

        // Moving to the other side of the band must swap arrows within 0.5 s, hiding the old one
        // instead of leaving both visible.
        Eyes(0.5f, 0.2f, 0.5f, 0.2f);
        Run(0.5f);
        Assert.True(V.arrowUp.activeSelf);
        Assert.False(V.arrowDown.activeSelf);
    }

    [Fact]
    public void IpdOutsideTheBandShowsWhichWayToTurnAfterTheDebounce()
    {
        StartCalibration();
        // IPD guidance is only tested once the position step has finished, which posGuide hiding
        // marks.
        Assert.True(RunUntil(() => !V.posGuide.activeSelf, 10f));
        Eyes(0.6f, 0.5f, 0.5f, 0.5f);
        Run(0.3f);
        Assert.False(V.antiClockwise.activeSelf);
        Run(0.2f);
        Assert.True(V.antiClockwise.activeSelf);

        // Centred pupils, but SteamVR's IPD below the range.
        Eyes(0.5f, 0.5f, 0.5f, 0.5f);
        VRRuntime.IpdMeters = 0.058f;
        Run(0.5f);
        // Clockwise with centred pupils shows that the runtime IPD alone, at 0.058 m, triggers
        // guidance.
        Assert.True(V.clockwise.activeSelf);
        Assert.False(V.antiClockwise.activeSelf);
    }

    [Fact]
    public void LeavingTheBandRestartsTheCount()
    {
        StartCalibration();
        // After 2.5 s in band, one frame outside, then 2.5 s more, a count that did not reset
        // would already have passed 3 s. So posCheck being off at 2.5 s and on after 3.1 s shows
        // the count restarted.
        Run(2.5f);
        Eyes(0.5f, 0.8f, 0.5f, 0.8f);
        Frames(1);
        Eyes(0.5f, 0.5f, 0.5f, 0.5f);
        Run(2.5f);
        Assert.False(V.posCheck.activeSelf);
        Run(0.6f);
        Assert.True(V.posCheck.activeSelf);

        Assert.True(RunUntil(() => !V.posGuide.activeSelf, 3f));
        Run(2.5f);
        Eyes(0.7f, 0.5f, 0.5f, 0.5f);
        Frames(1);
        Eyes(0.5f, 0.5f, 0.5f, 0.5f);
        Run(2.5f);
        Assert.False(V.ipdCheck.activeSelf);
        Run(0.6f);
        Assert.True(V.ipdCheck.activeSelf);
    }

    [Fact]
    public void APointCollectedWithoutValidEyeDataFailsBackToTheLandingPage()
    {
        StartCalibration();
        Assert.True(RunUntil(() => V.instructionBoard.activeSelf, 20f));
        // Eye data goes invalid only once the instruction board is up, so the failure comes from
        // point collection and not from the position or IPD steps.
        EyeTracker.EyesValid = false;

        Assert.True(RunUntil(() => V.failed.activeSelf, 30f));
        Assert.True(RunUntil(() => !Scene.Calibration.activeSelf, 5f));
        Assert.True(Scene.LandingPage.activeSelf);
        Assert.False(Scene.EvaluationPage.activeSelf);
        Assert.False(EyeTracker.Calibrated);
        Assert.DoesNotContain("CalibrationLog", IniText);
        Assert.Equal(SRanipal_Eye_Framework.FrameworkStatus.STOP, SRanipal_Eye_Framework.Status);
    }

    [Fact]
    public void ClosingTheDashboardMidCalibrationAbortsIt()
    {
        StartCalibration();
        Run(1f);
        VRRuntime.CloseDashboard();
        Frames(1);

        Assert.False(Scene.Calibration.activeSelf);
        Assert.True(Scene.LandingPage.activeSelf);
        Assert.False(Scene.BackgroundOverlay.activeSelf);
        Assert.False(HVRClass.Store["hvr_dashboard/blockIPDOverlay"]);
        // Running 40 s after the abort confirms the abandoned run never reaches the evaluation
        // page.
        Run(40f);
        Assert.False(Scene.EvaluationPage.activeSelf);
        Assert.DoesNotContain("CalibrationLog", IniText);
    }

    [Fact]
    public void TheErrorTextShowsWhenTheFrameworkCannotStart()
    {
        // With tracking disabled the framework cannot start, so the error overlay replaces loading
        // and clears after about 2 s.
        EyeTracker.TrackingEnabled = false;
        StartCalibration();

        Assert.True(Scene.ErrorOverlay.activeSelf);
        Assert.False(Scene.LoadingOverlay.activeSelf);
        Assert.False(Scene.Calibration.activeSelf);
        Run(2.1f);
        Assert.False(Scene.ErrorOverlay.activeSelf);
        Assert.False(Scene.BackgroundOverlay.activeSelf);
        Assert.True(Scene.LandingPage.activeSelf);
        Assert.Equal(VROverlayInputMethod.Mouse, VRRuntime.Find(Scene.DashboardKey).inputMethod);
    }
}

public class LandingPageRuleTests : Harness
{
    [Fact]
    public void AClickFiresOnlyWhenReleasedOverTheControlsItWasPressedOn()
    {
        Ini("[UserConfig]|AcceptEULA=1|");
        BuildAndOpen();
        Vector2 away = new Vector2(0.9f, 0.05f);

        // Press on the toggle and release away, then press away and release on it. Neither pair
        // counts as a click, so nothing is written.
        Point(Scene.Toggle);
        Press();
        Point(away);
        Release();
        Point(away);
        Press();
        Point(Scene.Toggle);
        Release();

        Assert.DoesNotContain("EnableEyeTracking", IniText);
        Assert.False(Scene.Toggle.IsOn);
    }

    [Fact]
    public void TheToggleWithoutAcceptedEulaStaysOffAndWritesNothing()
    {
        // No ini is prepared, so the EULA is unaccepted and the file must not be created.
        BuildAndOpen();

        Click(Scene.Toggle);

        Assert.False(Scene.Toggle.IsOn);
        Assert.True(Scene.DisabledCalibrateButton.activeSelf);
        Assert.False(File.Exists(IniPath));
    }

    [Fact]
    public void ALanguageWithoutAFileGetsTheBuiltInEnglish()
    {
        // French has no language file here, so the built-in English strings must be used.
        WithSteamLanguage("french", () => Build());

        Assert.Equal("CALIBRATE", Scene.CalibrateLabel.text);
        Assert.Equal("Follow the dot.", Scene.Visualizer.hint.GetComponent<UnityEngine.UI.Text>().text);
    }
}

public class OverlayRuleTests : Harness
{
    [Fact]
    public void WithoutOneTextureTheOtherIsStillSubmittedAndPointingStillWorks()
    {
        BuildAndOpen();
        VRRuntime.Overlay overlay = VRRuntime.Find(Scene.DashboardKey);

        Scene.Overlay.overlayTexture = null;
        // With the overlay texture removed, the thumbnail is still submitted once per frame: two
        // frames, two submits.
        int thumbnail = overlay.thumbnail.textureSubmits;
        Frames(2);
        Assert.Equal(thumbnail + 2, overlay.thumbnail.textureSubmits);

        Scene.Overlay.overlayTexture = Scene.Texture;
        // With the thumbnail removed instead, pointing must still highlight the toggle.
        Scene.Overlay.thumbnailTexture = null;
        UnityEngine.UI.Button toggle = Scene.Toggle.GetComponent<UnityEngine.UI.Button>();
        Point(toggle);
        Assert.Equal(toggle.colors.highlightedColor, toggle.targetGraphic.color);
    }

    [Fact]
    public void ATallOverlayTakesThePointerDownToItsBottom()
    {
        Ini("[UserConfig]|EnableEyeTracking=1|");
        Build();
        // The overlay is deactivated while its texture is swapped, giving a texture Scene.Height
        // wide and Scene.Width tall.
        Scene.Overlay.gameObject.SetActive(false);
        Scene.Overlay.overlayTexture = new RenderTexture(Scene.Height, Scene.Width, 24);
        Scene.Overlay.gameObject.SetActive(true);
        VRRuntime.OpenDashboard();
        Frames(1);

        // The Calibrate button's centre, 512 across and 190 up, on a 768 by 1024 texture.
        Point(new Vector2(512f / Scene.Height, 1f - 190f / Scene.Width));

        Assert.Equal(Scene.CalibrateButton.colors.highlightedColor, Scene.CalibrateButton.targetGraphic.color);
    }
}
