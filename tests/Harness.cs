using System;
using System.IO;
using UnityEngine;
using Valve.VR;
using HVR;
using Microsoft.Win32;
using ViveSR.anipal.Eye;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds the program as the start does and steps the engine at 60 frames a second
/// with no sleeping. Inputs go in only as a user's would: through the SteamVR, eye tracker and
/// HVR stand-ins, the ini file and the registry.
/// </summary>
public abstract class Harness : IDisposable
{
    protected const float Frame = 1f / 60f;
    protected readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "eye-tests-" + Guid.NewGuid().ToString("N"));
    protected readonly string IniPath;
    protected Scene Scene;

    protected Harness()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
        string iniFolder = Path.Combine(ConfigHome, "unity3d", Scene.CompanyName, "SR_Config");
        Directory.CreateDirectory(iniFolder);
        IniPath = Path.Combine(iniFolder, "SRanipalConfig.ini");
        Engine.Reset();
        OpenVR.Shutdown();
        VRRuntime.Reset();
        HVRClass.Shutdown();
        HVRClass.Store.Clear();
        EyeTracker.Reset();
        // A headset with an eye tracker, as the start has it.
        VRRuntime.IpdMeters = 0.064f;
        EyeTracker.Connected = true;
        EyeTracker.TrackingEnabled = true;
    }

    public void Dispose()
    {
        Engine.Reset();
        OpenVR.Shutdown();
        HVRClass.Shutdown();
        Directory.Delete(ConfigHome, true);
    }

    protected Scene Build()
    {
        Scene = Scene.Build();
        Frames(1);
        return Scene;
    }

    /// <summary>Builds, and the user opens the dashboard.</summary>
    protected void BuildAndOpen()
    {
        Build();
        VRRuntime.OpenDashboard();
        Frames(1);
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Step(Frame);
    }

    protected static void Run(float seconds) { Frames((int)Math.Round(seconds / Frame)); }

    /// <summary>Steps until the condition holds; false if it doesn't within the time.</summary>
    protected static bool RunUntil(Func<bool> condition, float seconds)
    {
        for (int i = 0; i < seconds / Frame; i++)
        {
            if (condition()) return true;
            Engine.Step(Frame);
        }
        return condition();
    }

    protected static void Eyes(float lx, float ly, float rx, float ry)
    {
        EyeTracker.EyesValid = true;
        EyeTracker.LeftPupil = new Vector2(lx, ly);
        EyeTracker.RightPupil = new Vector2(rx, ry);
    }

    protected static void Point(Vector2 uv)
    {
        VRRuntime.PointAt(uv.x, uv.y);
        Frames(1);
    }

    protected static void Point(Component control) { Point(Scene.UV(control)); }

    protected static void Press() { VRRuntime.Press(); Frames(1); }
    protected static void Release() { VRRuntime.Release(); Frames(1); }

    protected static void Click(Component control)
    {
        Point(control);
        Press();
        Release();
    }

    /// <summary>Builds with the Steam client's language set in the registry, and removes it after.</summary>
    protected static void WithSteamLanguage(string language, Action build)
    {
        RegistryKey steam = Registry.CurrentUser.CreateSubKey(@"Software\Valve\Steam");
        steam.SetValue("Language", language);
        try { build(); }
        finally { steam.DeleteValue("Language"); }
    }

    protected void Ini(string text) { File.WriteAllText(IniPath, text.Replace("|", "\n")); }
    protected string IniText { get { return File.Exists(IniPath) ? File.ReadAllText(IniPath) : ""; } }

    /// <summary>Opens the dashboard with eye tracking turned on and the eyes in range, and clicks Calibrate.</summary>
    protected void StartCalibration()
    {
        Ini("[UserConfig]|EnableEyeTracking=1|");
        Eyes(0.5f, 0.5f, 0.5f, 0.5f);
        BuildAndOpen();
        Frames(1);
        Click(Scene.CalibrateButton);
    }

    /// <summary>A whole calibration that succeeds, up to the evaluation page.</summary>
    protected void Calibrate()
    {
        StartCalibration();
        Assert.True(RunUntil(() => Scene.EvaluationPage.activeInHierarchy && !Scene.Calibration.activeSelf, 60f));
    }
}
