/*
 * Guides the user to turn the IPD knob until the eye tracker's pupil spacing agrees with the
 * headset's IPD setting. Start shows the IPD guide and starts a per-frame coroutine on the
 * framework instance. The coroutine compares pupil x positions with the current setting, slides a
 * handle along a curve, and picks clockwise or anticlockwise arrows. It holds for a debounce
 * before any display change and requires 3 s of agreement. After the check mark and a 1.5 s pause
 * it switches to State_Ready. End hides the shared canvas that the HMD step turned on.
 */
using System.Collections;
using UnityEngine;

namespace ViveSR.anipal.Eye.Calibration
{
    /// <summary>
    /// This class defines the IPD calibration state
    /// </summary>
    public class State_AdjustIPD : SRanipal_ICalibrationState
    {
        /// <summary>
        /// Frame-time accumulators: agreement time, disagreement time and time without valid pupil
        /// data.
        /// </summary>
        float goodIPDTimer;
        float badIPDTimer;
        float noDataTimer;

        /// <summary>
        /// A distance within 0.06 of 1 counts as aligned. After the ×30 scaling that means an
        /// offset under 1.8.
        /// </summary>
        const float IPDErrorTolerance = 0.06f;
        const float debounce_time = 0.4f;
        const float ok_time = 3f;
        const float minIPD = 62f;
        /// <summary>
        /// The setting plus the measured offset is clamped to this range before the distance is
        /// judged.
        /// </summary>
        const float maxIPD = 69f;
        VerboseData verboseData;

        public State_AdjustIPD(SRanipal_CalibrationStateManager manager, SRanipal_CalibrationVisualizer visualizer) : base(manager, visualizer) { StateName = "Adjust the IPD"; }

        public override void Start() {
            visualizer.posGuide.SetActive(false);
            visualizer.ipdCheck.SetActive(false);
            visualizer.antiClockwise.SetActive(false);
            visualizer.clockwise.SetActive(false);
            visualizer.handleBlue.SetActive(false);
            visualizer.handleWhite.SetActive(false);
            visualizer.ipdGuide.SetActive(true);
            visualizer.ipdBar.Play("ProgressBar_Counting", 0, 0f);
            SRanipal_Eye_Framework.Instance.StartCoroutine(AdjustIPDCoroutine());
        }

        IEnumerator AdjustIPDCoroutine()
        {
            while (true) {
                SRanipal_Eye_v2.GetVerboseData(out verboseData);
                // Scaled by 1000 so it can be compared directly with minIPD and maxIPD.
                float currentIPD = SRanipal_SteamVRUtils.GetSystemIPD() * 1000;

                // Gated on the validity of the pupil positions that are read below.
                if (verboseData.left.GetValidity(SingleEyeDataValidity.SINGLE_EYE_DATA_PUPIL_POSITION_IN_SENSOR_AREA_VALIDITY) && verboseData.right.GetValidity(SingleEyeDataValidity.SINGLE_EYE_DATA_PUPIL_POSITION_IN_SENSOR_AREA_VALIDITY))
                {
                    noDataTimer = 0;

                    // Get the distance between pupils and calibrate the distance
                    float distance = 1f - verboseData.left.pupil_position_in_sensor_area.x + verboseData.right.pupil_position_in_sensor_area.x;
                    // For example, left x 0.45 and right x 0.48 give a distance of 1.03 and an
                    // offset of 0.9. With a setting of 65 the adjusted value is 65.9.
                    float IPDOffset = (distance - 1) * 30f;
                    float adjustedIPD = currentIPD + IPDOffset;

                    // Clamping rewrites distance so that the adjusted value sits exactly on the
                    // bound. For example, a setting of 68.5 with offset 0.9 gives 69.4, and
                    // distance becomes 1 + 0.5 / 30 ≈ 1.017. A setting already at 69 yields
                    // distance 1 and counts as aligned.
                    if (adjustedIPD < minIPD)
                        distance = ((minIPD - currentIPD) / 30f) + 1;
                    if (adjustedIPD > maxIPD)
                        distance = ((maxIPD - currentIPD) / 30f) + 1;

                    bool IPDOk = System.Math.Abs(distance - 1) < IPDErrorTolerance;

                    // Move the handle to optimal position
                    float handleRange = 100f;
                    // The lerp factor is Time.deltaTime × 10. At 60 fps the handle covers about a
                    // sixth of the remaining gap each frame.
                    float lerpSpeed = 10f;

                    // The handle's x comes from the visualizer's curve over the signed error,
                    // scaled by 100. Its y and z come from handleInitPosition.
                    float targetPosition = visualizer.handleCurve.Evaluate(distance - 1) * handleRange;
                    Vector3 targetLocalPosition = new Vector3(targetPosition, visualizer.handleInitPosition.y, visualizer.handleInitPosition.z);
                    visualizer.handleWhite.transform.localPosition = Vector3.Lerp(visualizer.handleWhite.transform.localPosition, targetLocalPosition, Time.deltaTime * lerpSpeed);
                    visualizer.handleBlue.transform.localPosition = Vector3.Lerp(visualizer.handleBlue.transform.localPosition, targetLocalPosition, Time.deltaTime * lerpSpeed);

                    // If the user's IPD is optimized
                    if (IPDOk)
                    {
                        badIPDTimer = 0f;
                        goodIPDTimer += Time.deltaTime;

                        if (goodIPDTimer > debounce_time)
                        {
                            visualizer.ipdProgress.SetActive(true);
                            // Same normalized fill as the HMD step: the bar is empty at 0.4 s and
                            // full at 3 s.
                            visualizer.ipdBar.Play("ProgressBar_Counting", 0, (goodIPDTimer - debounce_time) / (ok_time - debounce_time));
                            visualizer.handleBlue.SetActive(true);
                            visualizer.handleWhite.SetActive(false);
                            visualizer.clockwise.SetActive(false);
                            visualizer.antiClockwise.SetActive(false);
                        }
                    }
                    // If not optimized
                    else
                    {
                        badIPDTimer += Time.deltaTime;
                        // The dwell restarts at once, but the bar and arrows change only after the
                        // debounce.
                        goodIPDTimer = 0;

                        if(badIPDTimer > debounce_time)
                        {
                            visualizer.ipdProgress.SetActive(false);
                            visualizer.ipdBar.Play("ProgressBar_Counting", 0, 0);
                            // A distance above 1 shows the clockwise arrow, and 1 or below shows
                            // the anticlockwise arrow.
                            if (distance > 1f)
                            {
                                visualizer.clockwise.SetActive(true);
                                visualizer.antiClockwise.SetActive(false);
                            }
                            else
                            {
                                visualizer.clockwise.SetActive(false);
                                visualizer.antiClockwise.SetActive(true);
                            }
                            visualizer.handleBlue.SetActive(false);
                            visualizer.handleWhite.SetActive(true);
                        }
                    }

                    // After 3 s of agreement the loop exits with the check mark and particle
                    // effect.
                    if (goodIPDTimer > ok_time)
                    {
                        visualizer.ipdProgress.SetActive(false);
                        visualizer.ipdCheck.SetActive(true);
                        visualizer.ipdCheckParticle.Play();
                        break;
                    }
                }
                else
                {
                    // As in the HMD step, goodIPDTimer is kept during dropouts. Only the widgets
                    // revert to the neutral white handle.
                    noDataTimer += Time.deltaTime;

                    if(noDataTimer > debounce_time)
                    {
                        visualizer.ipdProgress.SetActive(false);
                        visualizer.handleWhite.SetActive(true);
                        visualizer.handleBlue.SetActive(false);
                        visualizer.clockwise.SetActive(false);
                        visualizer.antiClockwise.SetActive(false);
                    }
                }

                yield return null;
            }

            yield return new WaitForSeconds(1.5f);
            // The coroutine itself makes the move to State_Ready after the 1.5 s pause.
            state_manager.SetState(new State_Ready(state_manager, visualizer));
        }

        public override void End() {
            goodIPDTimer = 0;
            // Hides the canvas that State_AdjustHMD's Start activated, which ends the guide
            // display.
            visualizer.canvas.SetActive(false);
            visualizer.handleWhite.transform.localPosition = visualizer.handleInitPosition;
        }

        /// <summary>
        /// Maps a setting linearly onto ±IPDErrorTolerance around 66. For example, 72 gives 0.06,
        /// 69 gives 0.03, 60 gives -0.06, and 66 gives 0.
        /// </summary>
        float calcIPDOffset(float currentIPDSetting)
        {
            float centerIPD = 66f;
            float distance;
            if (currentIPDSetting > centerIPD)
            {
                distance = IPDErrorTolerance * ((currentIPDSetting - centerIPD) / (72f - centerIPD));
            }
            else if (currentIPDSetting < centerIPD)
            {
                distance = -IPDErrorTolerance * ((centerIPD - currentIPDSetting) / (centerIPD - 60f));
            }
            else
            {
                distance = 0f;
            }

            return distance;
        }
    }

    public class State_AdjustIPD_Finish : SRanipal_ICalibrationState
    {
        public State_AdjustIPD_Finish(SRanipal_CalibrationStateManager manager, SRanipal_CalibrationVisualizer visualizer) : base(manager, visualizer) { StateName = "Finished the IPD setting"; }

        /// <summary>
        /// Replaces itself with State_Ready on its first Update.
        /// </summary>
        public override void Update()
        {
            state_manager.SetState(new State_Ready(state_manager, visualizer));
        }
    }
}
