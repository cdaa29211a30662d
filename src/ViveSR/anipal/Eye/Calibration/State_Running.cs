/*
 * Starts a calibration session and shows the hint for two seconds. It then polls the finished flag
 * each frame and switches to State_Finish, and leaving the state releases the session.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ViveSR.anipal.Eye.Calibration
{
    public class State_Running : SRanipal_ICalibrationState
    {
        public State_Running(SRanipal_CalibrationStateManager manager, SRanipal_CalibrationVisualizer visualizer) : base(manager, visualizer)
        {
            StateName = "Calibration is running";
        }

        public override void Start()
        {
            // Cleared first so a finished flag from an earlier run does not end this one at once.
            SRanipal_CalibrationProcesser.ResetCalibrationResult();
            SRanipal_CalibrationProcesser.instance.StartCalibrationAndAnimation();
            SRanipal_Eye_Framework.Instance.StartCoroutine(RunningCoroutine());
        }

        IEnumerator RunningCoroutine()
        {
            visualizer.hint.SetActive(true);
            yield return new WaitForSeconds(2.0f);
            visualizer.hint.SetActive(false);

            while (true)
            {
                if (SRanipal_CalibrationProcesser.IsCalibrationFinished() == true)
                {
                    state_manager.SetState(new State_Finish(state_manager, visualizer));
                    break;
                }
                yield return null;
            }
        }

        public override void End()
        {
            // Also clears the processer's stored coroutine, which PerformCalibration needs before
            // another run can start.
            SRanipal_CalibrationProcesser.instance.ReleaseCalibration();
        }
    }
}
