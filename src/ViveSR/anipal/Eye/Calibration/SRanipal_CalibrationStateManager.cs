/*
 * Implements a small state machine in which SetState ends the old state at once but defers the new
 * state's Start to the next UpdateState. That call then runs Start and Update together, and states
 * are plain classes that override no-op hooks.
 */
namespace ViveSR.anipal.Eye.Calibration
{
    public class SRanipal_CalibrationStateManager
    {
        SRanipal_ICalibrationState CurrentState;
        bool IsStateStart = false;

        public void SetState(SRanipal_ICalibrationState NewState)
        {
            // Reset first so the next UpdateState calls Start exactly once; a SetState made inside
            // a state's Update therefore starts the new state on the following frame.
            IsStateStart = false;
            if (CurrentState != null)
                CurrentState.End();
            CurrentState = NewState;
        }

        public void UpdateState()
        {
            if(IsStateStart == false && CurrentState != null)
            {
                CurrentState.Start();
                IsStateStart = true;
            }

            if(CurrentState != null)
            {
                CurrentState.Update();
            }
        }
    }

    public class SRanipal_ICalibrationState
    {
        protected SRanipal_CalibrationStateManager state_manager;
        protected SRanipal_CalibrationVisualizer visualizer;

        string state = "";
        public string StateName { get { return state; } set { state = value; } }

        public SRanipal_ICalibrationState(SRanipal_CalibrationStateManager manager, SRanipal_CalibrationVisualizer Visualizer)
        {
            state_manager = manager;
            visualizer = Visualizer;
        }

        public virtual void Start() { }
        public virtual void Update() { }
        public virtual void End() { }
    }
}
