// Stand-in for the eye tracker's SDK and runtime (ViveSR.anipal...): errors, the eye framework,
// verbose eye data, gaze rays, the runtime connection, the eye tracking setting and the
// calibration runtime. EyeTracker holds what the device and its runtime report: whether the
// tracker is there, whether eye tracking is on, each eye's pupil position and the gaze
// direction, all as the start (the user's input) or a test gave them.
using System.Collections.Generic;
using UnityEngine;

namespace ViveSR.anipal
{
    public enum Error { RUNTIME_NOT_FOUND = -3, NOT_INITIAL = -2, FAILED = -1, WORK = 0, INVALID_INPUT = 1 }
    public enum AnipalStatus { ERROR, IDLE, WORKING }
}

namespace ViveSR.anipal.Eye
{
    public static class EyeTracker
    {
        public static bool Connected;
        public static bool TrackingEnabled;
        /// <summary>False while the tracker sees no eyes.</summary>
        public static bool EyesValid;
        public static Vector2 LeftPupil, RightPupil;
        /// <summary>Gaze direction in the headset's frame, Unity's axes (+z forward).</summary>
        public static Vector3 GazeDirection = new Vector3(0, 0, 1);
        /// <summary>Set once a calibration has been computed and applied.</summary>
        public static bool Calibrated;

        public static void Reset()
        {
            Connected = TrackingEnabled = EyesValid = Calibrated = false;
            LeftPupil = RightPupil = Vector2.zero;
            GazeDirection = new Vector3(0, 0, 1);
            SRanipal_Eye_Framework.Status = SRanipal_Eye_Framework.FrameworkStatus.STOP;
            Calibration.SRanipal_Eye_Calibration.handles.Clear();
        }

        internal static bool Working
        {
            get { return SRanipal_Eye_Framework.Status == SRanipal_Eye_Framework.FrameworkStatus.WORKING && Connected && TrackingEnabled; }
        }
    }

    public static class SRanipal_Eye { }

    public enum GazeIndex { LEFT, RIGHT, COMBINE }

    public enum SingleEyeDataValidity
    {
        SINGLE_EYE_DATA_GAZE_ORIGIN_VALIDITY,
        SINGLE_EYE_DATA_GAZE_DIRECTION_VALIDITY,
        SINGLE_EYE_DATA_PUPIL_DIAMETER_VALIDITY,
        SINGLE_EYE_DATA_EYE_OPENNESS_VALIDITY,
        SINGLE_EYE_DATA_PUPIL_POSITION_IN_SENSOR_AREA_VALIDITY
    }

    public struct SingleEyeData
    {
        public ulong eye_data_validata_bit_mask;
        public Vector2 pupil_position_in_sensor_area;
        public bool GetValidity(SingleEyeDataValidity validity) { return (eye_data_validata_bit_mask & (1UL << (int)validity)) != 0; }
    }

    public struct VerboseData
    {
        public SingleEyeData left;
        public SingleEyeData right;
    }

    public static class SRanipal_Eye_v2
    {
        /// <summary>The tracker's current data; every validity bit is set while it sees both eyes.</summary>
        public static bool GetVerboseData(out VerboseData data)
        {
            data = new VerboseData();
            if (!EyeTracker.Working) return false;
            ulong mask = EyeTracker.EyesValid ? 0x1FUL : 0UL;
            data.left = new SingleEyeData { eye_data_validata_bit_mask = mask, pupil_position_in_sensor_area = EyeTracker.LeftPupil };
            data.right = new SingleEyeData { eye_data_validata_bit_mask = mask, pupil_position_in_sensor_area = EyeTracker.RightPupil };
            return true;
        }

        /// <summary>A ray from between the eyes along the gaze, in the headset's frame.</summary>
        public static bool GetGazeRay(GazeIndex index, out Ray ray)
        {
            ray = new Ray();
            if (!EyeTracker.Working || !EyeTracker.EyesValid) return false;
            ray = new Ray(Vector3.zero, EyeTracker.GazeDirection);
            return true;
        }
    }

    public class SRanipal_Eye_Framework : MonoBehaviour
    {
        public enum FrameworkStatus { STOP, START, WORKING, ERROR }

        public static FrameworkStatus Status { get; set; }

        public static SRanipal_Eye_Framework Instance { get { return FindObjectOfType<SRanipal_Eye_Framework>(); } }

        /// <summary>WORKING while the tracker is there and eye tracking is on, else ERROR.</summary>
        public void StartFramework()
        {
            Status = FrameworkStatus.START;
            Status = EyeTracker.Connected && EyeTracker.TrackingEnabled ? FrameworkStatus.WORKING : FrameworkStatus.ERROR;
        }

        public void StopFramework() { Status = FrameworkStatus.STOP; }
    }

    public static class SRanipal_Internal_API
    {
        public static Error CreateRuntimeConnection() { return EyeTracker.Connected ? Error.WORK : Error.RUNTIME_NOT_FOUND; }
    }

    public static class SRanipal_EyeTrackingSetting
    {
        public static Error SetEyeTrackingState(bool enable)
        {
            if (!EyeTracker.Connected) return Error.RUNTIME_NOT_FOUND;
            EyeTracker.TrackingEnabled = enable;
            return Error.WORK;
        }
    }
}

namespace ViveSR.anipal.Eye.Calibration
{
    /// <summary>The calibration runtime: each call on a handle leaves a result that GetError hands back.</summary>
    public static class SRanipal_Eye_Calibration
    {
        internal class Run { public Error result = Error.WORK; public int points; }
        internal static readonly Dictionary<int, Run> handles = new Dictionary<int, Run>();
        static int s_next;

        static Error Step(int handle, System.Func<Run, Error> step)
        {
            Run run;
            if (!handles.TryGetValue(handle, out run)) return Error.NOT_INITIAL;
            run.result = step(run);
            return run.result;
        }

        public static Error Initial(ref int handle)
        {
            if (!EyeTracker.Connected) return Error.RUNTIME_NOT_FOUND;
            handle = ++s_next;
            handles[handle] = new Run();
            return Error.WORK;
        }

        public static Error SetLensConfigure(int handle, float ipd) { return Step(handle, r => ipd > 0f ? Error.WORK : Error.INVALID_INPUT); }
        public static Error Start(int handle) { return Step(handle, r => Error.WORK); }
        public static Error Clear(int handle) { return Step(handle, r => { r.points = 0; return Error.WORK; }); }

        /// <summary>Collected only while both eyes give valid data.</summary>
        public static Error CollectPoint(int handle, Vector3 point)
        {
            return Step(handle, r =>
            {
                if (!EyeTracker.Working || !EyeTracker.EyesValid) return Error.FAILED;
                r.points++;
                return Error.WORK;
            });
        }

        public static Error ComputeAndApply(int handle)
        {
            return Step(handle, r =>
            {
                if (r.points == 0) return Error.FAILED;
                EyeTracker.Calibrated = true;
                return Error.WORK;
            });
        }

        public static Error Stop(int handle) { return Step(handle, r => Error.WORK); }

        public static Error Release(int handle) { return handles.Remove(handle) ? Error.WORK : Error.NOT_INITIAL; }

        /// <summary>True once the last call's result is ready, with that result.</summary>
        public static bool GetError(int handle, out Error error)
        {
            Run run;
            error = handles.TryGetValue(handle, out run) ? run.result : Error.NOT_INITIAL;
            return true;
        }
    }
}
