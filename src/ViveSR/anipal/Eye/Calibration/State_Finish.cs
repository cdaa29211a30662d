/*
 * The final calibration state reads the processer's success flag once and shows the matching
 * result panel for three seconds. It then hides the board and hands control to the flow
 * controller's success or failure handler.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ViveSR.anipal.Eye.Calibration
{
    public class State_Finish : SRanipal_ICalibrationState
    {
        public State_Finish(SRanipal_CalibrationStateManager manager, SRanipal_CalibrationVisualizer visualizer) : base(manager, visualizer)
        {
            StateName = "Calibration finished, show calibration result.";
        }
        public override void Start()
        {
            // Runs on the framework instance, so disabling the starter stops it; this state has no
            // Update and stays current until another state is set.
            SRanipal_Eye_Framework.Instance.StartCoroutine(FinishCoroutine());
        }

        IEnumerator FinishCoroutine()
        {
            if (SRanipal_CalibrationProcesser.IsCalibrationSuccess() == true)
            {
                visualizer.success.SetActive(true);
                FlowController.Instance.WriteLastCalibratedTime();
                yield return new WaitForSeconds(3.0f);
                visualizer.instructionBoard.SetActive(false);
                FlowController.Instance.CalibrationSuccessHandler();
            }
            else
            {
                visualizer.failed.SetActive(true);
                yield return new WaitForSeconds(3.0f);
                visualizer.instructionBoard.SetActive(false);
                FlowController.Instance.CalibrationFailedHandler();
            }
        }
    }
}
