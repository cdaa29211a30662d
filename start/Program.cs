using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;
using ViveSR.anipal.Eye;

/// <summary>
/// The host's part: builds the scene, runs the frame loop until Application.Quit and exits with
/// its code. Each line of standard input is one action of the headset user, taken one a frame,
/// which reaches the code only through the SteamVR and eye tracker stand-ins.
/// </summary>
public static class Program
{
    static readonly BlockingCollection<string> lines = new BlockingCollection<string>();
    static float waitUntil;

    public static int Main()
    {
        // A headset with an eye tracker: SteamVR reports its IPD, the tracker is there and on.
        VRRuntime.IpdMeters = 0.064f;
        EyeTracker.Connected = true;
        EyeTracker.TrackingEnabled = true;

        Scene scene = Scene.Build();
        // The eye tracker's runtime keeps its ini file in this folder.
        Directory.CreateDirectory(Path.Combine(Directory.GetParent(Application.persistentDataPath).FullName, "SR_Config"));

        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        return Engine.Run(() => TakeAction(scene));
    }

    static void TakeAction(Scene scene)
    {
        string line;
        if (Time.time < waitUntil || !lines.TryTake(out line)) return;
        string[] a = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return;
        try
        {
            switch (a[0])
            {
                case "open": VRRuntime.OpenDashboard(); break;
                case "close": VRRuntime.CloseDashboard(); break;
                case "point": VRRuntime.PointAt(F(a[1]), F(a[2])); break;
                case "press": VRRuntime.Press(); break;
                case "release": VRRuntime.Release(); break;
                case "eyes":
                    EyeTracker.EyesValid = a[1] != "off";
                    if (EyeTracker.EyesValid)
                    {
                        EyeTracker.LeftPupil = new Vector2(F(a[1]), F(a[2]));
                        EyeTracker.RightPupil = new Vector2(F(a[3]), F(a[4]));
                    }
                    break;
                case "gaze": EyeTracker.GazeDirection = new Vector3(F(a[1]), F(a[2]), F(a[3])); break;
                case "ipd": VRRuntime.IpdMeters = F(a[1]) / 1000f; break;
                case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), a[1])); break;
                case "wait": waitUntil = Time.time + F(a[1]); break;
                case "show": Show(scene); break;
                case "quit": VRRuntime.Quit(); break;
                default: Console.Error.WriteLine("unknown action: " + line); break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
        {
            Console.Error.WriteLine("bad action: " + line);
        }
    }

    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>Prints the active UI objects with their texts, the toggle's state, where each
    /// PointerUI and EyeUI control lies on the overlay, and which controls and labels are lit.</summary>
    static void Show(Scene scene)
    {
        Console.WriteLine("---- screen (dashboard " + (VRRuntime.DashboardVisible ? "open" : "closed") + ") ----");
        Print(scene.Canvas.transform, "");
        if (scene.Calibration.activeInHierarchy) Print(scene.Calibration.transform, "");
        Console.WriteLine("----");
    }

    static void Print(Transform t, string indent)
    {
        GameObject go = t.gameObject;
        if (!go.activeInHierarchy) return;
        string line = indent + go.name;
        Text text = go.GetComponent<Text>();
        if (text != null && text.text.Length > 0) line += ": \"" + text.text.Replace("\n", " ") + "\"";
        ToggleSpriteSwap toggle = go.GetComponent<ToggleSpriteSwap>();
        if (toggle != null) line += " [toggle " + (toggle.IsOn ? "on" : "off") + "]";
        Selectable s = go.GetComponent<Selectable>();
        if (s != null && (go.CompareTag("PointerUI") || go.CompareTag("EyeUI")))
        {
            Vector2 uv = Scene.UV(s);
            line += string.Format(CultureInfo.InvariantCulture, " [{0} at {1:0.###} {2:0.###}", go.tag, uv.x, uv.y);
            if (go.CompareTag("EyeUI"))
            {
                Vector3 g = Scene.GazeAt(uv);
                line += string.Format(CultureInfo.InvariantCulture, ", gaze {0:0.###} {1:0.###} {2:0.###}", g.x, g.y, g.z);
            }
            line += (Lit(s.targetGraphic.color, s.colors.normalColor, s.colors.highlightedColor) ? ", lit" : "") + "]";
        }
        TextColorTransition transition = go.GetComponent<TextColorTransition>();
        if (transition != null && Lit(text.color, transition.normalColor, transition.highlightedColor)) line += " [lit]";
        Console.WriteLine(line);
        for (int i = 0; i < t.childCount; i++) Print(t.GetChild(i), indent + "  ");
    }

    /// <summary>Whether a control or label shows its highlighted colour: the pointer or gaze is on it.</summary>
    static bool Lit(Color color, Color normal, Color highlighted)
    {
        return color == highlighted && highlighted != normal;
    }
}
