/*
 * Runs the eye-calibration flow while enabled. On enable it suppresses the IPD overlay and starts
 * a state machine in State_Prepare, and it ticks that machine every frame. On disable it hides the
 * visuals and stops the coroutines running on the framework instance.
 */
using UnityEngine;
using Valve.VR;
using ViveSR.anipal.Eye;
using ViveSR.anipal.Eye.Calibration;
using static ViveSR.anipal.Eye.Calibration.SRanipal_Eye_Calibration;

namespace ViveSR.anipal.Eye.Calibration
{
    public class SRanipal_CalibrationStarter : MonoBehaviour
    {
        SRanipal_CalibrationStateManager CalibrationStateManager;

        public SRanipal_CalibrationVisualizer CalibrationVisualizer;

        private void OnEnable()
        {
            // Calibration에 진입할때 다시 덮어씁니다
            HVRManager.HVRSettingsSetBool("hvr_dashboard", "blockIPDOverlay", true);
            SRanipal_SteamVRUtils.SetOverlayAlpha("system.IPDValue", 0.0f);

            if (CalibrationStateManager == null)
                CalibrationStateManager = new SRanipal_CalibrationStateManager();
            CalibrationStateManager.SetState(new State_Prepare(CalibrationStateManager, CalibrationVisualizer));
        }

        private void OnDisable()
        {
            if (CalibrationVisualizer != null)
                CalibrationVisualizer.HideVisualizer();
            // The state coroutines run on this framework object; the processer's own session
            // coroutine runs on the processer and is not stopped here.
            SRanipal_Eye_Framework.Instance.StopAllCoroutines(); // stop all calibration coroutines
        }

        private void Update()
        {
            CalibrationStateManager.UpdateState();
        }
    }
}
