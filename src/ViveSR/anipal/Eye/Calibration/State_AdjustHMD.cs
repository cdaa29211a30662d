/*
 * Walks the user through setting the headset height during eye calibration. State_Prepare hands
 * over to State_AdjustHMD on its first update. State_AdjustHMD's Start resets the guide widgets
 * and starts a coroutine that reads eye data every frame. The coroutine averages the two pupils'
 * vertical sensor positions, moves the headset icon to match, and uses debounced timers to show up
 * or down arrows or a progress bar. After the pupils stay inside the target band long enough it
 * shows a check mark, waits, and switches to State_AdjustIPD itself. End puts the icons back and
 * clears the progress.
 */
using System.Collections;
using UnityEngine;
namespace ViveSR.anipal.Eye.Calibration
{
    /// <summary>
    /// This state describes the starting state of calibration
    /// </summary>
    public class State_Prepare : SRanipal_ICalibrationState
    {
        public State_Prepare(SRanipal_CalibrationStateManager manager, SRanipal_CalibrationVisualizer visualizer) : base(manager, visualizer) { StateName = "Prepare"; }
        /// <summary>
        /// The first Update replaces this state with State_AdjustHMD, so Prepare lasts one update.
        /// </summary>
        public override void Update()
        {
            state_manager.SetState(new State_AdjustHMD(state_manager, visualizer));
        }
    }

    /// <summary>
    /// This class defines the HMD position guide state
    /// The class responds user position in real time based on the tracking data
    /// If the user's pupil stays in the good range for a certain amount of time, the current position is considered as good position
    /// </summary>
    public class State_AdjustHMD : SRanipal_ICalibrationState
    {
        /// <summary>
        /// Captured from the white icon in Start. Adjusted positions keep its x and z and change
        /// only y, and End restores it.
        /// </summary>
        Vector3 hmdInitPosition;
        const float HMDPositionStandard = 0.5f;
        /// <summary>
        /// The good band is the open interval 0.35 to 0.65 of averaged pupil y. Both ends count as
        /// out of range.
        /// </summary>
        const float HMDPositionTolerance = 0.15f;
        const float ok_time = 3f;
        /// <summary>
        /// A state must hold for more than 0.4 s before the display changes. The progress bar then
        /// fills over the remaining 2.6 s of the 3 s dwell.
        /// </summary>
        const float debounce_time = 0.4f;
        float goodPosTimer;
        float posTooLowTimer;
        float posTooHighTimer;
        /// <summary>
        /// Each timer adds Time.deltaTime per frame while its condition holds, and the competing
        /// timers are zeroed.
        /// </summary>
        float noDataTimer;
        VerboseData verboseData;

        public State_AdjustHMD(SRanipal_CalibrationStateManager manager, SRanipal_CalibrationVisualizer visualizer) : base(manager, visualizer) { StateName = "Adjust HMD position"; }

        public override void Start() {
            visualizer.canvas.SetActive(true);
            visualizer.posGuide.SetActive(true);
            visualizer.ipdGuide.SetActive(false);
            visualizer.hmdWhite.SetActive(true);
            visualizer.hmdBlue.SetActive(false);
            visualizer.arrowUp.SetActive(false);
            visualizer.arrowDown.SetActive(false);
            visualizer.posCheck.SetActive(false);
            visualizer.hmdProgress.SetActive(false);
            visualizer.instructionBoard.SetActive(false);
            hmdInitPosition = visualizer.hmdWhite.transform.localPosition;
            visualizer.hmdBar.Play("ProgressBar_Counting", 0, 0f);
            // The coroutine runs on the framework instance, so it polls every frame on its own and
            // makes the transition to the next state when done.
            SRanipal_Eye_Framework.Instance.StartCoroutine(AdjustHMDCoroutine());
        }

        IEnumerator AdjustHMDCoroutine()
        {
            while (true) {
                SRanipal_Eye_v2.GetVerboseData(out verboseData);

                // Both eyes need a valid pupil position before the averaged y is used. Otherwise
                // the no-data branch runs.
                if (verboseData.left.GetValidity(SingleEyeDataValidity.SINGLE_EYE_DATA_PUPIL_POSITION_IN_SENSOR_AREA_VALIDITY) && verboseData.right.GetValidity(SingleEyeDataValidity.SINGLE_EYE_DATA_PUPIL_POSITION_IN_SENSOR_AREA_VALIDITY))
                {
                    noDataTimer = 0;
                    float yPos = (verboseData.left.pupil_position_in_sensor_area.y + verboseData.right.pupil_position_in_sensor_area.y) / 2;
                    // Maps pupil y to the icon's local y. For example, 0.5 gives 24, 0.35 gives 12
                    // and 0.65 gives 36.
                    float yTranslation = yPos * 80 - 16;
                    Vector3 adjustPos = new Vector3(hmdInitPosition.x, yTranslation, hmdInitPosition.z);
                    visualizer.hmdWhite.transform.localPosition = adjustPos;
                    visualizer.hmdBlue.transform.localPosition = adjustPos;

                    // If the pupil location is good
                    if (yPos < (HMDPositionStandard + HMDPositionTolerance) && yPos > (HMDPositionStandard - HMDPositionTolerance))
                    {
                        goodPosTimer += Time.deltaTime;
                        posTooLowTimer = 0f;
                        posTooHighTimer = 0f;

                        // The blue icon and progress appear only after the debounce, so brief
                        // passes through the band cause no flicker.
                        if (goodPosTimer > debounce_time)
                        {
                            visualizer.hmdProgress.SetActive(true);
                            // The bar is scrubbed to a normalized time. For example, goodPosTimer
                            // 1.7 gives (1.7 - 0.4) / 2.6 = 0.5.
                            visualizer.hmdBar.Play("ProgressBar_Counting", 0, (goodPosTimer - debounce_time) / (ok_time - debounce_time));
                            visualizer.hmdWhite.SetActive(false);
                            visualizer.hmdBlue.SetActive(true);
                            visualizer.arrowUp.SetActive(false);
                            visualizer.arrowDown.SetActive(false);
                        }
                    }
                    // If the pupil location is out of the good range
                    else
                    {
                        // Leaving the band restarts the dwell from zero. A yPos of exactly 0.65 or
                        // 0.35 matches neither branch below, so only this reset happens.
                        goodPosTimer = 0;
                        visualizer.hmdBar.Play("ProgressBar_Counting", 0, 0);
                        visualizer.hmdProgress.SetActive(false);

                        if (yPos > (HMDPositionStandard + HMDPositionTolerance))
                        {
                            posTooHighTimer += Time.deltaTime;
                            posTooLowTimer = 0;

                            // Pupils above the band show the down arrow once the debounce passes.
                            if(posTooHighTimer > debounce_time)
                            {
                                visualizer.hmdWhite.SetActive(true);
                                visualizer.hmdBlue.SetActive(false);
                                visualizer.arrowUp.SetActive(false);
                                visualizer.arrowDown.SetActive(true);
                            }
                        }
                        // If the pupil location is too low
                        else if (yPos < (HMDPositionStandard - HMDPositionTolerance))
                        {
                            posTooLowTimer += Time.deltaTime;
                            posTooHighTimer = 0;

                            // Pupils below the band show the up arrow.
                            if (posTooLowTimer > debounce_time)
                            {
                                visualizer.hmdWhite.SetActive(true);
                                visualizer.hmdBlue.SetActive(false);
                                visualizer.arrowUp.SetActive(true);
                                visualizer.arrowDown.SetActive(false);
                            }
                        }
                    }

                    // Once 3 s of continuous good position has built up, the loop ends after
                    // showing the check and particle effect.
                    if (goodPosTimer > ok_time)
                    {
                        visualizer.hmdProgress.SetActive(false);
                        visualizer.posCheck.SetActive(true);
                        visualizer.positionCheckParticle.Play();
                        break;
                    }
                }
                else
                {
                    // Missing data leaves goodPosTimer untouched, so a short dropout continues the
                    // dwell instead of restarting it.
                    noDataTimer += Time.deltaTime;

                    if (noDataTimer > debounce_time)
                    {
                        visualizer.hmdProgress.SetActive(false);
                        visualizer.hmdWhite.SetActive(true);
                        visualizer.hmdBlue.SetActive(false);
                    }
                }

                yield return null;
            }

            // Gives the check mark 1.5 s on screen before the IPD state takes over.
            yield return new WaitForSeconds(1.5f);
            state_manager.SetState(new State_AdjustIPD(state_manager, visualizer));
        }

        public override void End()
        {
            // Resets the dwell, the bar and both icon positions.
            goodPosTimer = 0;
            visualizer.hmdBar.Play("ProgressBar_Counting", 0, 0);
            visualizer.hmdWhite.transform.localPosition = hmdInitPosition;
            visualizer.hmdBlue.transform.localPosition = hmdInitPosition;
        }
    }

    /// <summary>
    /// This state is transient - unnecessary to modify
    /// </summary>
    public class State_AdjustHMD_Finish : SRanipal_ICalibrationState
    {
        public State_AdjustHMD_Finish(SRanipal_CalibrationStateManager manager, SRanipal_CalibrationVisualizer visualizer) : base(manager, visualizer) { StateName = "Finished the HMD position setting"; }

        public override void Update()
        {
            state_manager.SetState(new State_AdjustIPD(state_manager, visualizer));
        }
    }
}
