#if UNITY_STANDALONE_WIN

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valve.VR;
using ViveSR.anipal.Eye;
using ViveSR.anipal.Eye.Calibration;

public class DashboardGazeVisualizer : MonoBehaviour
{
    public OpenVRDashboardOverlay dashboardOverlay;
    public GraphicRaycaster graphicRaycaster;
    public RenderTexture renderTexture;

    private GameObject hmdObject;               // Spoofed HMD for generating the gaze ray
    private Vector2 mousePosOnCanvas = Vector2.zero;

    private readonly string eyeUITag = "EyeUI";
    private HashSet<Selectable> currentTargets = new HashSet<Selectable>();

    private void OnEnable()
    {
        hmdObject = new GameObject("HMD_Object");
        hmdObject.hideFlags = HideFlags.HideInHierarchy;    // Don't show this spoofed HMD in the hierarchy window
    }

    private void OnDisable()
    {
        Destroy(hmdObject);
    }

    private void Update()
    {
        if (SRanipal_Eye_Framework.Status != SRanipal_Eye_Framework.FrameworkStatus.WORKING)
        {
            Debug.Log("Eye framework is not working.");
            return;
        }

        CVROverlay overlay = OpenVR.Overlay;
        CVRCompositor compositor = OpenVR.Compositor;
        if (overlay == null || compositor == null)
        {
            Debug.Log("No overlay or compositor interface is found.");
            return;
        }
        if (dashboardOverlay.overlayHandle == OpenVR.k_ulOverlayHandleInvalid)
        {
            Debug.Log("Invalid overlay handle.");
            return;
        }

        TrackedDevicePose_t[] trackingPoses = new TrackedDevicePose_t[1];
        EVRCompositorError error = compositor.GetLastPoseForTrackedDeviceIndex(OpenVR.k_unTrackedDeviceIndex_Hmd, ref trackingPoses[0], ref trackingPoses[0]);
        if (error != EVRCompositorError.None)
        {
            Debug.Log("Failed to get hmd pose.");
            return;
        }

        // Update HMD pose
        SRanipal_SteamVRUtils.RigidTransform rigidTransform = new SRanipal_SteamVRUtils.RigidTransform(trackingPoses[0].mDeviceToAbsoluteTracking);
        hmdObject.transform.position = rigidTransform.pos;
        hmdObject.transform.rotation = rigidTransform.rot;

        // Get gaze ray
        Ray gazeRay;
        bool hasRay = SRanipal_Eye_v2.GetGazeRay(GazeIndex.COMBINE, out gazeRay);
        if (hasRay)
        {
            gazeRay.origin = hmdObject.transform.TransformPoint(gazeRay.origin);
            gazeRay.direction = hmdObject.transform.TransformDirection(gazeRay.direction);
        }
        else
        {
            return;
        }

        // Perform ray-casting from eye-gaze
        VROverlayIntersectionParams_t intersectionParams = new VROverlayIntersectionParams_t();
        intersectionParams.vSource.v0 = gazeRay.origin.x;
        intersectionParams.vSource.v1 = gazeRay.origin.y;
        intersectionParams.vSource.v2 = -gazeRay.origin.z;
        intersectionParams.vDirection.v0 = gazeRay.direction.x;
        intersectionParams.vDirection.v1 = gazeRay.direction.y;
        intersectionParams.vDirection.v2 = -gazeRay.direction.z;
        intersectionParams.eOrigin = compositor.GetTrackingSpace();
        VROverlayIntersectionResults_t intersectionResults = new VROverlayIntersectionResults_t();
        bool hasIntersection = overlay.ComputeOverlayIntersection(dashboardOverlay.overlayHandle, ref intersectionParams, ref intersectionResults);
        if (hasIntersection)
        {
            // Update mouse position on UI
            UpdateSimulatedMouse(intersectionResults.vUVs.v0, intersectionResults.vUVs.v1);
        }
    }

    public void UpdateSimulatedMouse(float x, float y)
    {
        if (renderTexture == null || graphicRaycaster == null)
            return;

        if (x < 0 || x > 1 || y < 0 || y > 1)
            return;

        mousePosOnCanvas.x = renderTexture.width * x;
        mousePosOnCanvas.y = renderTexture.height * (1 - y);

        PointerEventData pointerData = new PointerEventData(EventSystem.current);
        pointerData.position = mousePosOnCanvas;
        pointerData.button = PointerEventData.InputButton.Left;

        List<RaycastResult> rayCastResults = new List<RaycastResult>();
        graphicRaycaster.Raycast(pointerData, rayCastResults);
        if (rayCastResults.Count > 0)
        {
            pointerData.pointerCurrentRaycast = rayCastResults[0];
            pointerData.pointerPressRaycast = rayCastResults[0];
        }
        HashSet<Selectable> previousTargets = new HashSet<Selectable>(currentTargets);
        currentTargets.Clear();

        // Update simulated triggers
        for (int i = 0; i < rayCastResults.Count; i++)
        {
            RaycastResult result = rayCastResults[i];
            Selectable target = result.gameObject.GetComponentInParent<Selectable>();
            if (target != null && target.CompareTag(eyeUITag))
            {
                currentTargets.Add(target);
            }
        }

        // Execute pointer enter event
        HashSet<Selectable> newTargets = new HashSet<Selectable>(currentTargets);
        newTargets.ExceptWith(previousTargets);
        foreach (Selectable target in newTargets)
        {
            ExecuteEvents.Execute(target.gameObject, pointerData, ExecuteEvents.pointerEnterHandler);
        }

        // Execute pointer exit event
        HashSet<Selectable> differenceTargets = new HashSet<Selectable>(previousTargets);
        differenceTargets.ExceptWith(currentTargets);
        foreach (Selectable target in differenceTargets)
        {
            ExecuteEvents.Execute(target.gameObject, pointerData, ExecuteEvents.pointerExitHandler);
        }
    }
}
#endif
