// Stand-in for the SteamVR runtime and its OpenVR binding (Valve.VR). VRRuntime holds what the
// runtime holds: overlays kept by key with their properties and textures, the system's own IPD
// overlay "system.IPDValue", the dashboard, the headset's IPD and pose, and one event queue for
// the system and one per overlay. Its user-side members (OpenDashboard, PointAt, Press, Quit...)
// are what the headset user does; the start and the tests call them. The CVR* classes are the
// binding's interfaces over that state, with the members that src/ calls.
using System;
using System.Collections.Generic;

namespace Valve.VR
{
    public enum EVRInitError { None = 0 }
    public enum EVRApplicationType { VRApplication_Other = 0, VRApplication_Scene = 1, VRApplication_Overlay = 2 }
    public enum EVREventType
    {
        VREvent_None = 0, VREvent_MouseMove = 300, VREvent_MouseButtonDown = 301, VREvent_MouseButtonUp = 302,
        VREvent_OverlayShown = 500, VREvent_OverlayHidden = 501, VREvent_DashboardActivated = 502,
        VREvent_DashboardDeactivated = 503, VREvent_Quit = 700
    }
    public enum EVRMouseButton { Left = 1, Right = 2, Middle = 4 }
    public enum EVROverlayError { None = 0, UnknownOverlay = 10, InvalidHandle = 11, KeyInUse = 13 }
    public enum EVRCompositorError { None = 0, InvalidDevice = 102 }
    public enum ETextureType { DirectX = 0, OpenGL = 1, Vulkan = 2 }
    public enum EColorSpace { Auto = 0, Gamma = 1, Linear = 2 }
    public enum VROverlayInputMethod { None = 0, Mouse = 1 }
    public enum ETrackingUniverseOrigin { TrackingUniverseSeated = 0, TrackingUniverseStanding = 1 }
    public enum ETrackedDeviceProperty { Prop_UserIpdMeters_Float = 2003 }
    public enum ETrackedPropertyError { TrackedProp_Success = 0, TrackedProp_UnknownProperty = 3 }

    public struct HmdVector2_t { public float v0, v1; }
    public struct HmdVector3_t { public float v0, v1, v2; }
    public struct HmdMatrix34_t { public float m0, m1, m2, m3, m4, m5, m6, m7, m8, m9, m10, m11; }
    public struct Texture_t { public IntPtr handle; public ETextureType eType; public EColorSpace eColorSpace; }
    public struct VRTextureBounds_t { public float uMin, vMin, uMax, vMax; }
    public struct VREvent_Mouse_t { public float x, y; public uint button; }
    public struct VREvent_Data_t { public VREvent_Mouse_t mouse; }
    public struct VREvent_t { public uint eventType; public uint trackedDeviceIndex; public float eventAgeSeconds; public VREvent_Data_t data; }
    public struct TrackedDevicePose_t { public HmdMatrix34_t mDeviceToAbsoluteTracking; public bool bPoseIsValid; }
    public struct VROverlayIntersectionParams_t { public HmdVector3_t vSource; public HmdVector3_t vDirection; public ETrackingUniverseOrigin eOrigin; }
    public struct VROverlayIntersectionResults_t { public HmdVector3_t vPoint; public HmdVector3_t vNormal; public HmdVector2_t vUVs; public float fDistance; }

    public static class OpenVR
    {
        public const ulong k_ulOverlayHandleInvalid = 0;
        public const uint k_unTrackedDeviceIndex_Hmd = 0;

        public static CVRSystem System { get; private set; }
        public static CVROverlay Overlay { get; private set; }
        public static CVRCompositor Compositor { get; private set; }

        public static CVRSystem Init(ref EVRInitError peError, EVRApplicationType eApplicationType)
        {
            // Always reports success and ignores eApplicationType, whereas the real OpenVR.Init
            // fails with an error when no runtime or headset is available.
            peError = EVRInitError.None;
            System = new CVRSystem();
            Overlay = new CVROverlay();
            Compositor = new CVRCompositor();
            return System;
        }

        /// <summary>The runtime drops the overlays that this application made.</summary>
        public static void Shutdown()
        {
            System = null;
            Overlay = null;
            Compositor = null;
            VRRuntime.DropApplicationOverlays();
        }
    }

    public class CVRSystem
    {
        public bool PollNextEvent(ref VREvent_t pEvent, uint uncbVREvent)
        {
            if (VRRuntime.systemEvents.Count == 0) return false;
            pEvent = VRRuntime.systemEvents.Dequeue();
            return true;
        }

        public float GetFloatTrackedDeviceProperty(uint unDeviceIndex, ETrackedDeviceProperty prop, ref ETrackedPropertyError pError)
        {
            // Only the headset's IPD is known here; every other device or property gives
            // TrackedProp_UnknownProperty, whereas the real runtime answers many properties.
            if (unDeviceIndex != OpenVR.k_unTrackedDeviceIndex_Hmd || prop != ETrackedDeviceProperty.Prop_UserIpdMeters_Float)
            {
                pError = ETrackedPropertyError.TrackedProp_UnknownProperty;
                return 0f;
            }
            pError = ETrackedPropertyError.TrackedProp_Success;
            return VRRuntime.IpdMeters;
        }
    }

    public class CVRCompositor
    {
        public EVRCompositorError GetLastPoseForTrackedDeviceIndex(uint unDeviceIndex, ref TrackedDevicePose_t pOutputPose, ref TrackedDevicePose_t pOutputGamePose)
        {
            if (unDeviceIndex != OpenVR.k_unTrackedDeviceIndex_Hmd) return EVRCompositorError.InvalidDevice;
            pOutputPose = new TrackedDevicePose_t { mDeviceToAbsoluteTracking = VRRuntime.HeadsetPose, bPoseIsValid = true };
            pOutputGamePose = pOutputPose;
            return EVRCompositorError.None;
        }

        /// <summary>
        /// Always Standing, whatever tracking space the real compositor is set to.
        /// </summary>
        public ETrackingUniverseOrigin GetTrackingSpace() { return ETrackingUniverseOrigin.TrackingUniverseStanding; }
    }

    public class CVROverlay
    {
        EVROverlayError With(ulong handle, Action<VRRuntime.Overlay> set)
        {
            VRRuntime.Overlay o;
            if (!VRRuntime.overlays.TryGetValue(handle, out o)) return EVROverlayError.InvalidHandle;
            set(o);
            return EVROverlayError.None;
        }

        public EVROverlayError CreateDashboardOverlay(string pchOverlayKey, string pchOverlayFriendlyName, ref ulong pMainHandle, ref ulong pThumbnailHandle)
        {
            if (VRRuntime.Find(pchOverlayKey) != null) return EVROverlayError.KeyInUse;
            VRRuntime.Overlay main = VRRuntime.Add(pchOverlayKey, pchOverlayFriendlyName, true);
            main.thumbnail = VRRuntime.Add(pchOverlayKey + ".thumbnail", pchOverlayFriendlyName, false);
            pMainHandle = main.handle;
            pThumbnailHandle = main.thumbnail.handle;
            return EVROverlayError.None;
        }

        public EVROverlayError FindOverlay(string pchOverlayKey, ref ulong pOverlayHandle)
        {
            VRRuntime.Overlay o = VRRuntime.Find(pchOverlayKey);
            if (o == null) return EVROverlayError.UnknownOverlay;
            pOverlayHandle = o.handle;
            return EVROverlayError.None;
        }

        public EVROverlayError DestroyOverlay(ulong ulOverlayHandle)
        {
            return VRRuntime.Remove(ulOverlayHandle) ? EVROverlayError.None : EVROverlayError.InvalidHandle;
        }

        public string GetOverlayErrorNameFromEnum(EVROverlayError error) { return "VROverlayError_" + error; }

        public EVROverlayError SetOverlaySortOrder(ulong h, uint unSortOrder) { return With(h, o => o.sortOrder = unSortOrder); }
        public EVROverlayError SetOverlayInputMethod(ulong h, VROverlayInputMethod eInputMethod) { return With(h, o => o.inputMethod = eInputMethod); }
        public EVROverlayError SetOverlayMouseScale(ulong h, ref HmdVector2_t pvecMouseScale) { HmdVector2_t s = pvecMouseScale; return With(h, o => o.mouseScale = s); }
        public EVROverlayError SetOverlayWidthInMeters(ulong h, float fWidthInMeters) { return With(h, o => o.widthInMeters = fWidthInMeters); }
        public EVROverlayError SetOverlayTexelAspect(ulong h, float fTexelAspect) { return With(h, o => o.texelAspect = fTexelAspect); }
        public EVROverlayError SetOverlayColor(ulong h, float fRed, float fGreen, float fBlue) { return With(h, o => o.color = new[] { fRed, fGreen, fBlue }); }
        public EVROverlayError SetOverlayAlpha(ulong h, float fAlpha) { return With(h, o => o.alpha = fAlpha); }
        public EVROverlayError SetOverlayTextureColorSpace(ulong h, EColorSpace eTextureColorSpace) { return With(h, o => o.colorSpace = eTextureColorSpace); }
        public EVROverlayError SetOverlayTextureBounds(ulong h, ref VRTextureBounds_t pOverlayTextureBounds) { VRTextureBounds_t b = pOverlayTextureBounds; return With(h, o => o.bounds = b); }

        public EVROverlayError SetOverlayTexture(ulong h, ref Texture_t pTexture)
        {
            Texture_t t = pTexture;
            // Stores the texture and counts the submission; nothing is ever displayed, unlike the
            // real runtime.
            return With(h, o => { o.texture = t; o.textureSubmits++; });
        }

        public bool IsDashboardVisible() { return VRRuntime.DashboardVisible; }

        public bool IsOverlayVisible(ulong ulOverlayHandle)
        {
            // Only the overlay shown in the open dashboard counts as visible; there is no
            // ShowOverlay here, whereas the real runtime also reports overlays shown outside the
            // dashboard as visible.
            return VRRuntime.DashboardVisible && VRRuntime.shown != null && VRRuntime.shown.handle == ulOverlayHandle;
        }

        public bool PollNextOverlayEvent(ulong ulOverlayHandle, ref VREvent_t pEvent, uint uncbVREvent)
        {
            VRRuntime.Overlay o;
            if (!VRRuntime.overlays.TryGetValue(ulOverlayHandle, out o) || o.events.Count == 0) return false;
            pEvent = o.events.Dequeue();
            return true;
        }

        /// <summary>Opens the dashboard on the overlay with this key.</summary>
        public void ShowDashboard(string pchOverlayToShow)
        {
            VRRuntime.Overlay o = VRRuntime.Find(pchOverlayToShow);
            if (o != null && o.dashboard) VRRuntime.Show(o);
        }

        /// <summary>Where the ray meets the plane of the visible dashboard overlay, as UV from its top left.</summary>
        public bool ComputeOverlayIntersection(ulong ulOverlayHandle, ref VROverlayIntersectionParams_t pParams, ref VROverlayIntersectionResults_t pResults)
        {
            if (!IsOverlayVisible(ulOverlayHandle)) return false;
            return VRRuntime.Intersect(VRRuntime.shown, pParams.vSource, pParams.vDirection, ref pResults);
        }
    }

    public static class VRRuntime
    {
        /// <summary>How far in front of the headset the dashboard stands, in metres.</summary>
        public const float DashboardDistance = 2f;
        public const string SystemIpdOverlayKey = "system.IPDValue";

        public class Overlay
        {
            public ulong handle;
            public string key, name;
            public bool dashboard;
            public Overlay thumbnail;
            public uint sortOrder;
            public VROverlayInputMethod inputMethod;
            public HmdVector2_t mouseScale = new HmdVector2_t { v0 = 1, v1 = 1 };
            public float widthInMeters = 1f, texelAspect = 1f, alpha = 1f;
            public float[] color = { 1, 1, 1 };
            public EColorSpace colorSpace;
            public VRTextureBounds_t bounds;
            public Texture_t texture;
            public int textureSubmits;
            internal readonly Queue<VREvent_t> events = new Queue<VREvent_t>();
        }

        internal static readonly Dictionary<ulong, Overlay> overlays = new Dictionary<ulong, Overlay>();
        internal static readonly Queue<VREvent_t> systemEvents = new Queue<VREvent_t>();
        internal static Overlay shown;
        static ulong s_nextHandle;
        static Overlay s_systemIpd;
        static float s_mouseX, s_mouseY;

        public static bool DashboardVisible { get; private set; }
        /// <summary>The headset's IPD setting in metres.</summary>
        public static float IpdMeters { get; set; }
        /// <summary>The headset's pose in the tracking space (OpenVR's axes: x right, y up, -z forward).</summary>
        public static HmdMatrix34_t HeadsetPose { get; set; }

        static VRRuntime() { Reset(); }

        /// <summary>A runtime just started: no application overlays, only the system's IPD overlay.</summary>
        public static void Reset()
        {
            overlays.Clear();
            systemEvents.Clear();
            shown = null;
            DashboardVisible = false;
            IpdMeters = 0f;
            HeadsetPose = new HmdMatrix34_t { m0 = 1, m5 = 1, m10 = 1 };
            s_systemIpd = Add(SystemIpdOverlayKey, "IPD", false);
        }

        public static Overlay Find(string key)
        {
            foreach (Overlay o in overlays.Values) if (o.key == key) return o;
            return null;
        }

        internal static Overlay Add(string key, string name, bool dashboard)
        {
            Overlay o = new Overlay { handle = ++s_nextHandle, key = key, name = name, dashboard = dashboard };
            overlays[o.handle] = o;
            return o;
        }

        internal static bool Remove(ulong handle)
        {
            Overlay o;
            if (!overlays.TryGetValue(handle, out o)) return false;
            overlays.Remove(handle);
            if (o.thumbnail != null) overlays.Remove(o.thumbnail.handle);
            if (shown == o) shown = null;
            return true;
        }

        internal static void DropApplicationOverlays()
        {
            foreach (Overlay o in new List<Overlay>(overlays.Values))
                if (o != s_systemIpd) Remove(o.handle);
        }

        static void Send(Queue<VREvent_t> queue, EVREventType type, uint button = 0)
        {
            queue.Enqueue(new VREvent_t
            {
                eventType = (uint)type,
                data = new VREvent_Data_t { mouse = new VREvent_Mouse_t { x = s_mouseX, y = s_mouseY, button = button } }
            });
        }

        static void SendDashboards(EVREventType type)
        {
            foreach (Overlay o in overlays.Values) if (o.dashboard) Send(o.events, type);
        }

        internal static void Show(Overlay o)
        {
            if (!DashboardVisible)
            {
                DashboardVisible = true;
                SendDashboards(EVREventType.VREvent_DashboardActivated);
            }
            else if (shown == o) return;
            else if (shown != null) Send(shown.events, EVREventType.VREvent_OverlayHidden);
            shown = o;
            Send(o.events, EVREventType.VREvent_OverlayShown);
        }

        // ---- What the headset user does ----

        /// <summary>The user opens the dashboard on the overlay last shown, or the first one there is.</summary>
        public static void OpenDashboard()
        {
            Overlay o = shown;
            if (o == null) foreach (Overlay d in overlays.Values) if (d.dashboard) { o = d; break; }
            if (o != null) Show(o);
        }

        public static void CloseDashboard()
        {
            if (!DashboardVisible) return;
            DashboardVisible = false;
            if (shown != null) Send(shown.events, EVREventType.VREvent_OverlayHidden);
            SendDashboards(EVREventType.VREvent_DashboardDeactivated);
        }

        /// <summary>The controller points at (u, v) of the shown overlay, 0..1 from its top left.
        /// Mouse events reach an overlay only while its input method is Mouse.</summary>
        public static void PointAt(float u, float v)
        {
            if (!TakesMouse()) return;
            s_mouseX = u * shown.mouseScale.v0;
            // v is sent as measured from the top, whereas in OpenVR mouse coordinates have their
            // origin at the bottom left of the texture.
            s_mouseY = v * shown.mouseScale.v1;
            Send(shown.events, EVREventType.VREvent_MouseMove);
        }

        public static void Press() { if (TakesMouse()) Send(shown.events, EVREventType.VREvent_MouseButtonDown, (uint)EVRMouseButton.Left); }
        public static void Release() { if (TakesMouse()) Send(shown.events, EVREventType.VREvent_MouseButtonUp, (uint)EVRMouseButton.Left); }

        static bool TakesMouse() { return DashboardVisible && shown != null && shown.inputMethod == VROverlayInputMethod.Mouse; }

        /// <summary>SteamVR quits.</summary>
        public static void Quit() { Send(systemEvents, EVREventType.VREvent_Quit); }

        /// <summary>The overlay's plane stands DashboardDistance in front of the headset, facing it,
        /// widthInMeters wide and as high as its mouse scale's aspect makes it.</summary>
        internal static bool Intersect(Overlay o, HmdVector3_t source, HmdVector3_t direction, ref VROverlayIntersectionResults_t results)
        {
            // eOrigin is ignored and the plane is recomputed from HeadsetPose on every call, so it
            // follows the head, whereas the real dashboard stays where it was opened; the real
            // height also comes from the texture's aspect, not from the mouse scale.
            HmdMatrix34_t p = HeadsetPose;
            float[] right = { p.m0, p.m4, p.m8 }, up = { p.m1, p.m5, p.m9 }, back = { p.m2, p.m6, p.m10 };
            float[] center = { p.m3 - back[0] * DashboardDistance, p.m7 - back[1] * DashboardDistance, p.m11 - back[2] * DashboardDistance };
            float[] src = { source.v0, source.v1, source.v2 }, dir = { direction.v0, direction.v1, direction.v2 };
            float denom = Dot(dir, back);
            if (Math.Abs(denom) < 1e-6f) return false;
            float t = (Dot(center, back) - Dot(src, back)) / denom;
            if (t < 0f) return false;
            float[] hit = { src[0] + dir[0] * t, src[1] + dir[1] * t, src[2] + dir[2] * t };
            float[] local = { hit[0] - center[0], hit[1] - center[1], hit[2] - center[2] };
            float width = o.widthInMeters, height = o.widthInMeters * o.mouseScale.v1 / o.mouseScale.v0;
            float u = Dot(local, right) / width + 0.5f, v = 0.5f - Dot(local, up) / height;
            if (u < 0f || u > 1f || v < 0f || v > 1f) return false;
            results.vPoint = new HmdVector3_t { v0 = hit[0], v1 = hit[1], v2 = hit[2] };
            results.vNormal = new HmdVector3_t { v0 = back[0], v1 = back[1], v2 = back[2] };
            results.vUVs = new HmdVector2_t { v0 = u, v1 = v };
            results.fDistance = t;
            return true;
        }

        static float Dot(float[] a, float[] b) { return a[0] * b[0] + a[1] * b[1] + a[2] * b[2]; }
    }
}
