using UnityEngine;
using Valve.VR;

namespace ViveSR.anipal.Eye.Calibration
{
    /// <summary>
    /// Helpers over the OpenVR calls that calibration and the dashboard share.
    /// </summary>
    public static class SRanipal_SteamVRUtils
    {
        public static bool IsDashboardVisible()
        {
            return OpenVR.Overlay != null && OpenVR.Overlay.IsDashboardVisible();
        }

        /// <summary>
        /// Sets the alpha of the overlay with this key; does nothing if there is no such overlay.
        /// </summary>
        public static void SetOverlayAlpha(string overlayKey, float alpha)
        {
            CVROverlay overlay = OpenVR.Overlay;
            if (overlay == null) return;

            ulong handle = OpenVR.k_ulOverlayHandleInvalid;
            if (overlay.FindOverlay(overlayKey, ref handle) != EVROverlayError.None)
            {
                Debug.Log("Overlay not found: " + overlayKey);
                return;
            }
            overlay.SetOverlayAlpha(handle, alpha);
        }

        /// <summary>
        /// The headset's IPD in meters, as SteamVR reports it; 0 when it can't be read.
        /// </summary>
        public static float GetSystemIPD()
        {
            CVRSystem system = OpenVR.System;
            if (system == null) return 0f;

            ETrackedPropertyError error = ETrackedPropertyError.TrackedProp_Success;
            float ipd = system.GetFloatTrackedDeviceProperty(OpenVR.k_unTrackedDeviceIndex_Hmd, ETrackedDeviceProperty.Prop_UserIpdMeters_Float, ref error);
            return error == ETrackedPropertyError.TrackedProp_Success ? ipd : 0f;
        }

        /// <summary>
        /// A pose from OpenVR's right-handed 3x4 matrix, turned into Unity's left-handed axes by
        /// flipping z.
        /// </summary>
        public struct RigidTransform
        {
            public Vector3 pos;
            public Quaternion rot;

            public RigidTransform(HmdMatrix34_t pose)
            {
                pos = new Vector3(pose.m3, pose.m7, -pose.m11);
                // Columns 2 and 1 of the flipped matrix are the forward and up axes.
                Vector3 forward = new Vector3(-pose.m2, -pose.m6, pose.m10);
                Vector3 up = new Vector3(pose.m1, pose.m5, -pose.m9);
                rot = Quaternion.LookRotation(forward, up);
            }
        }
    }
}
