/*
 * Runs one eye-calibration session as a coroutine against a native calibration handle. The steps
 * are: initialise, set the lens configuration from the system IPD, start, clear, collect the five
 * points while the animator shows each one, then compute, apply and stop. Each native step after
 * Initial is followed by a wait that polls GetError until it reports. Any non-WORK code records
 * ResultErrorCode, releases the handle and reports false to the callback. The outcome lands in
 * static flags that the running and finish states poll, so the coroutine, handle and flags are
 * shared by all instances of this class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ViveSR.anipal.Eye;
using ViveSR.anipal.Eye.Calibration;
using static ViveSR.anipal.Eye.SRanipal_Eye;
using static ViveSR.anipal.Eye.Calibration.SRanipal_Eye_Calibration;

namespace ViveSR.anipal.Eye.Calibration
{
    public class SRanipal_CalibrationProcesser : MonoBehaviour
    {
        public static SRanipal_CalibrationProcesser instance;

        /// <summary>
        /// Taken from the same GameObject in Start, so an animator component must sit beside this
        /// one before a session begins.
        /// </summary>
        SRanipal_CalibrationAnimator animator;

        //  Calibration coroutine  //
        static Coroutine CalibrationCoroutineInstance = null;

        /// <summary>
        /// Both flags change only in OnCalibrationComplete and ResetCalibrationResult;
        /// State_Running resets them before each run so an earlier result is not read as the new
        /// one.
        /// </summary>
        static bool CalibrationFinished = false;
        static bool CalibrationSuccess = false;

        /// <summary>
        /// Filled by Initial through ref and passed to every later native call, including Release.
        /// </summary>
        static int CalibrationHandle = 0;
        Error ResultErrorCode;

        #region Setup and Teardown
        public void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Setup all the calibration points inside an array.
        /// </summary>
        public static Vector3[] CalibrationPoints =
        {
            // { x, y, z }
            new Vector3(0.0f, -0.13951293f,  1.9951283f),
            new Vector3(0.24557573f, 0.10758409f, 1.981948f),
            new Vector3(-0.24557573f, -0.38237092f, 1.947687f),
            new Vector3(-0.24557571f, 0.107584104f, 1.981948f),
            new Vector3(0.24557571f, -0.38237095f, 1.947687f),
        };

        /// <summary>
        /// Step 1 
        /// </summary>
        public void Start()
        {
            animator = GetComponent<SRanipal_CalibrationAnimator>();
        }

        void OnDisable()
        {
            // Disabling the component stops the session and frees the handle, even midway through.
            ReleaseCalibration();
        }

        public void OnApplicationQuit()
        {
            ResetCalibrationResult();
        }
        #endregion
        #region Main Calibration Method
        /// <summary>
        /// Query whether the most recent calibration was successful or not.
        /// </summary>
        /// <returns>The most recent result of calibration</returns>
        public static bool IsCalibrationSuccess()
        {
            return CalibrationSuccess;
        }

        /// <summary>
        /// Query whether or not calibration has been completed.
        /// </summary>
        /// <returns>The status of current calibration</returns>
        public static bool IsCalibrationFinished()
        {
            return CalibrationFinished;
        }

        public void ReleaseCalibration()
        {
            // Clearing the stored coroutine reopens PerformCalibration; the handle is released
            // whether or not a session ran.
            if (CalibrationCoroutineInstance != null)
            {
                StopCoroutine(CalibrationCoroutineInstance);
                CalibrationCoroutineInstance = null;
            }
            Release(CalibrationHandle);
        }

        public static void ResetCalibrationResult()
        {
            CalibrationFinished = false;
            CalibrationSuccess = false;
        }

        public Error GetResultErrorCode()
        {
            return ResultErrorCode;
        }

        /// <summary>
        /// This method initiates the calibration
        /// </summary>
        public void StartCalibrationAndAnimation()
        {
            // In this case, this method also starts the animation, since the calibration holds the required data readily at its disposal.
            PerformCalibration(OnCalibrationComplete);
        }

        /// <summary>
        /// Method that starts the coroutine
        /// </summary>
        public void PerformCalibration(Action<bool> calibrationComplete)
        {
            // Only ReleaseCalibration nulls the stored coroutine, so a later run needs that call
            // first; State_Running.End makes it.
            if (CalibrationCoroutineInstance == null)
            {
                CalibrationCoroutineInstance = StartCoroutine(CalibrationCoroutine(calibrationComplete));
            }
        }

        /// <summary>
        /// Step 2
        /// Method that calibrates with the help of callbacks.
        /// </summary>
        private IEnumerator CalibrationCoroutine(Action<bool> calibrationComplete)
        {
            bool result = false;
            Error error = Error.WORK;

            // Initial's return code is checked directly, without the polling wait used after the
            // later steps.
            error = Initial(ref CalibrationHandle);
            Debug.Log("Initial " + error + " , CalibrationHandle " + CalibrationHandle);
            if (error != Error.WORK)
            {
                this.ResultErrorCode = error;
                Release(CalibrationHandle);
                // The callback is invoked on every exit path, and that is what lets State_Running
                // leave its polling loop.
                calibrationComplete.Invoke(result);
                yield break;
            }

            float ipd = SRanipal_SteamVRUtils.GetSystemIPD();

            error = SetLensConfigure(CalibrationHandle, ipd);
            // WaitUntil re-evaluates GetError each frame until it returns true, and its out value
            // replaces the code SetLensConfigure returned, so the check below tests the reported
            // result.
            yield return new WaitUntil(() => SRanipal_Eye_Calibration.GetError(CalibrationHandle, out error));
            Debug.Log("SetLensConfigure " + error + " , CalibrationHandle " + CalibrationHandle);
            if (error != Error.WORK)
            {
                this.ResultErrorCode = error;
                Release(CalibrationHandle);
                calibrationComplete.Invoke(result);
                yield break;
            }

            error = SRanipal_Eye_Calibration.Start(CalibrationHandle);
            yield return new WaitUntil(() => SRanipal_Eye_Calibration.GetError(CalibrationHandle, out error));
            Debug.Log("Start " + error + " , CalibrationHandle " + CalibrationHandle);
            if (error != Error.WORK)
            {
                this.ResultErrorCode = error;
                Release(CalibrationHandle);
                calibrationComplete.Invoke(result);
                yield break;
            }

            error = SRanipal_Eye_Calibration.Clear(CalibrationHandle);
            yield return new WaitUntil(() => SRanipal_Eye_Calibration.GetError(CalibrationHandle, out error));
            Debug.Log("Clear " + error + " , CalibrationHandle " + CalibrationHandle);
            if (error != Error.WORK)
            {
                this.ResultErrorCode = error;
                Release(CalibrationHandle);
                calibrationComplete.Invoke(result);
                yield break;
            }

            bool isBad = false;
            Error badError = Error.WORK;

            // Clones the focus target before the first point, so IntroAnimation has an object to
            // move.
            animator.StartAnimation();

            // Points go in array order; index 0 is the one the animator pops in, and the rest
            // glide from their predecessor.
            for (int idx = 0; idx < CalibrationPoints.Length; idx++)
            {
                // Intro Animation
                animator.IntroAnimation(CalibrationPoints[idx]);
                // Each point is collected only after the target has arrived, including the 0.5 s
                // hold at the end of each intro.
                yield return WaitForAnimation();

                CollectPoint(CalibrationHandle, CalibrationPoints[idx]);
                yield return new WaitUntil(() => SRanipal_Eye_Calibration.GetError(CalibrationHandle, out error));

                // A bad point does not stop the loop; all five are still shown and the run fails
                // afterwards with the first bad point's error.
                if (!isBad) badError = error;
                // Trace for three points reporting WORK, X, Y: badError becomes WORK, then X, and
                // stays X, because the assignment above runs only while isBad is false.
                isBad |= error != Error.WORK;

                // Outro Animation
                animator.OutroAnimation();
                yield return WaitForAnimation();
            }

            if (isBad)
            {
                this.ResultErrorCode = badError;
                Release(CalibrationHandle);
                calibrationComplete.Invoke(result);
                yield break;
            }

            // Reached only when all five points reported WORK.
            error = ComputeAndApply(CalibrationHandle);
            yield return new WaitUntil(() => SRanipal_Eye_Calibration.GetError(CalibrationHandle, out error));
            if (error != Error.WORK)
            {
                this.ResultErrorCode = error;
                Release(CalibrationHandle);
                calibrationComplete.Invoke(result);
                yield break;
            }

            error = SRanipal_Eye_Calibration.Stop(CalibrationHandle);
            yield return new WaitUntil(() => SRanipal_Eye_Calibration.GetError(CalibrationHandle, out error));

            // Success depends on Stop alone; ResultErrorCode below records Stop's code either way.
            if (error == Error.WORK)
            {
                Debug.Log("CalibrationSuccess = true");
                result = true;
            }

            this.ResultErrorCode = error;
            Release(CalibrationHandle);
            calibrationComplete.Invoke(result);
        }

        /// <summary>
        /// This callback is called internally by the script following the end of calibration. 
        /// </summary>
        /// <param name="result"></param>
        private void OnCalibrationComplete(bool result)
        {
            // State_Running polls these static flags and State_Finish reads them; the error itself
            // stays in ResultErrorCode.
            CalibrationFinished = true;
            CalibrationSuccess = result;
        }

        IEnumerator WaitForAnimation()
        {
            // The flag is cleared after the animation has been started; this works because every
            // animator coroutine yields before it raises the flag.
            animator.AnimationHasCompleted = false;
            while (!animator.AnimationHasCompleted)
            {
                yield return null;
            }
        }
        #endregion
    }
}
