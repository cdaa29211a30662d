/*
 * Clears the result panels, shows the instruction board, and moves to State_Running once a little
 * over one second has passed.
 */
using UnityEngine;

namespace ViveSR.anipal.Eye.Calibration
{
    public class State_Ready : SRanipal_ICalibrationState
    {
        private float timer = 0;
        private const float ok_time = 1.0f;

        public State_Ready(SRanipal_CalibrationStateManager manager, SRanipal_CalibrationVisualizer visualizer) : base(manager, visualizer)
        {
            StateName = "Calibration is going to start";
        }

        public override void Start()
        {
            visualizer.canvas.SetActive(false);
            visualizer.hint.SetActive(false);
            visualizer.success.SetActive(false);
            visualizer.failed.SetActive(false);

            visualizer.instructionBoard.SetActive(true);
        }

        public override void Update()
        {
            // The timer lives in this instance and each entry creates a new State_Ready, so the
            // wait restarts from zero every time.
            timer += Time.deltaTime;
            if (timer > ok_time)
                state_manager.SetState(new State_Running(state_manager, visualizer));
        }
    }
}
