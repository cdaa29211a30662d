// Stand-in for the rest of the Unity engine that src/ uses (UnityEngine, UnityEngine.Rendering):
// time, application, logging, keyboard input, resources, JSON, textures and cameras (rendering
// does nothing), animators and particle systems that record what was played, animation curves.
using System;
using System.IO;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, OpenGLCore = 17, Vulkan = 21 }
}

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class Application
    {
        /// <summary>Set by Quit: the frame loop ends after this frame.</summary>
        public static bool isQuitting { get; internal set; }
        /// <summary>The code the program exits with.</summary>
        public static int quitCode { get; internal set; }

        public static int targetFrameRate { get; set; } = -1;
        public static string companyName { get; set; } = "DefaultCompany";
        public static string productName { get; set; } = "Program";

        /// <summary>The stand-in has no player window, as a player started with -batchmode.</summary>
        public static bool isBatchMode { get { return true; } }

        /// <summary>As on Linux: the _Data folder beside the program.</summary>
        public static string dataPath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, productName + "_Data"); } }

        /// <summary>As on Linux: $XDG_CONFIG_HOME (or ~/.config)/unity3d/company/product.</summary>
        public static string persistentDataPath
        {
            get
            {
                string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(config)) config = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "", ".config");
                return Path.Combine(Path.Combine(Path.Combine(config, "unity3d"), companyName), productName);
            }
        }

        /// <summary>Ends the frame loop after this frame; the program exits with exitCode.</summary>
        public static void Quit(int exitCode)
        {
            if (isQuitting) return;
            isQuitting = true;
            quitCode = exitCode;
        }

        public static void Quit() { Quit(0); }

    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogException(Exception e) { Console.Error.WriteLine(e); }
    }

    public enum KeyCode { Space = 32, Alpha0 = 48 }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        /// <summary>The key goes down in the coming frame, as a keyboard would report it.</summary>
        public static void PressKey(KeyCode key) { down.Add(key); }

        internal static void EndFrame() { down.Clear(); }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class Resources
    {
        /// <summary>Loads a text file (any extension) from the Resources folder beside the program.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string full = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", path);
            string folder = Path.GetDirectoryName(full);
            if (typeof(T) != typeof(TextAsset) || !Directory.Exists(folder)) return null;
            foreach (string file in Directory.GetFiles(folder, Path.GetFileName(full) + ".*"))
                if (Path.GetFileNameWithoutExtension(file) == Path.GetFileName(full))
                    return new TextAsset(File.ReadAllText(file)) as T;
            return null;
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) { return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json); }
    }

    public static class SystemInfo
    {
        /// <summary>No graphics device: rendering does nothing.</summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Null; } }
    }

    public class Texture : Object
    {
        static int s_next;
        readonly IntPtr m_native = new IntPtr(++s_next);
        public int width { get; protected set; }
        public int height { get; protected set; }
        public IntPtr GetNativeTexturePtr() { return m_native; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public struct RenderBuffer
    {
        public IntPtr GetNativeRenderBufferPtr() { return IntPtr.Zero; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public RenderBuffer colorBuffer { get { return new RenderBuffer(); } }
    }

    public class Sprite : Object { }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;

        public static Camera main { get { return FindObjectOfType<Camera>(); } }
        public static Camera[] allCameras { get { Camera c = main; return c == null ? new Camera[0] : new[] { c }; } }

        /// <summary>Nothing is drawn.</summary>
        public void Render() { }
    }

    /// <summary>Records the last state played and where in it.</summary>
    public class Animator : Behaviour
    {
        public string playedState { get; private set; }
        public float playedTime { get; private set; }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            playedState = stateName;
            playedTime = normalizedTime;
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>Keys joined by straight lines, held flat outside them.</summary>
    public class AnimationCurve
    {
        readonly Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0f;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time)
                    return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * (t - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
            return keys[keys.Length - 1].value;
        }
    }
}
