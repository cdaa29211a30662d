/*
 * Drives the focus target shown during eye calibration by cloning a prefab and playing one
 * coroutine per phase that moves and scales the clone, then raises AnimationHasCompleted. The
 * calibration coroutine calls StartAnimation once per run, then IntroAnimation and OutroAnimation
 * for each point, clearing and polling the completion flag between calls. The first point pops in
 * at its position, later points glide over from the previous one, and each collected point shrinks
 * to zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ViveSR.anipal.Eye.Calibration
{
    public class SRanipal_CalibrationAnimator : MonoBehaviour
    {
        public static SRanipal_CalibrationAnimator instance;

        //reference
        public GameObject FocusPointRef;

        private GameObject FocusPoint;
        private Vector3 FocusPointOriginalScale;
        private Animator FocusPointAnimator;

        /// <summary>
        /// Raised only at the end of each animation coroutine; the waiting side clears it and polls
        /// it every frame.
        /// </summary>
        public bool AnimationHasCompleted;

        public void Awake()
        {
            instance = this;
        }

        #region Setup and Teardown

        void OnDisable()
        {
            if (FocusPoint != null)
            {
                // The clone is destroyed here, so the next StartAnimation builds a fresh target.
                Destroy(FocusPoint);
                FocusPoint = null;
            }
        }
        #endregion

        #region Callbacks
        
        public void StartAnimation()
        {
            InstantiateFocusPoint();
        }
        
        public void IntroAnimation(Vector3 CalibrationPoint)
        {
            // Vector3 == compares approximately in Unity, so only a point equal to
            // CalibrationPoints[0] takes the appear path; every other point transitions from
            // wherever the target currently sits.
            bool isFirstPoint = CalibrationPoint == SRanipal_CalibrationProcesser.CalibrationPoints[0];
            StartCoroutine(isFirstPoint ? AppearAnimation(CalibrationPoint) : TransitionAnimation(CalibrationPoint));
        }

        public void OutroAnimation()
        {
            StartCoroutine(CalibratedPointAnimation());
        }

        #endregion

        #region Helpers

        void InstantiateFocusPoint()
        {
            FocusPoint = Instantiate(FocusPointRef);
            FocusPointOriginalScale = FocusPoint.transform.localScale;
            FocusPoint.SetActive(false);
        }
        
        IEnumerator AppearAnimation(Vector3 finalPosition)
        {
            FocusPoint.transform.localPosition = finalPosition;
            yield return new WaitForSeconds(2.0f); // sleep 2s

            FocusPoint.SetActive(true);

            float progress = 0.0f;
            while (progress < 1.0f)
            {
                progress += Time.deltaTime * 1.0f;
                float focuspoint_scale = EaseFocusPointScale_BackEase(progress);
                FocusPoint.transform.localScale = FocusPointOriginalScale * focuspoint_scale;
                yield return null;
            }
            yield return new WaitForSeconds(0.5f);
            AnimationHasCompleted = true;
        }

        IEnumerator TransitionAnimation(Vector3 finalPosition)
        {
            Vector3 startPosition = FocusPoint.transform.localPosition;
            Vector3 v = finalPosition - startPosition;

            yield return new WaitForSeconds(0.5f); // sleep 0.5

            float progress = 0.0f;
            while (progress < 1.0f)
            {
                // Rate 2.0 finishes in about half a second; the scale grows from zero because the
                // previous outro left it at zero.
                progress += Time.deltaTime * 2.0f;
                float focuspointscale = EaseFocusPointScale_QuadraticEase(progress);

                FocusPoint.transform.localPosition = startPosition + (v * focuspointscale);
                FocusPoint.transform.localScale = Vector3.Lerp(Vector3.zero, FocusPointOriginalScale, focuspointscale);
                yield return null;
            }
            // The last frame can push progress past 1, where the quadratic falls back below 1 (1.1
            // gives 0.99), so scale and position are snapped to their exact targets.
            FocusPoint.transform.localScale = FocusPointOriginalScale;
            FocusPoint.transform.localPosition = finalPosition;
            yield return new WaitForSeconds(0.5f);
            AnimationHasCompleted = true;
        }

        IEnumerator CalibratedPointAnimation()
        {
            yield return new WaitForSeconds(0.2f);

            Vector3 startScale = FocusPoint.transform.localScale;
            float progress = 0.0f;

            while (progress < 1.0f)
            {
                progress += Time.deltaTime * 5.0f;
                FocusPoint.transform.localScale = startScale * (1.0f - EaseFocusPointScale_QuadraticEase(progress));
                yield return null;
            }
            // Progress past 1 leaves 1 minus the ease slightly above zero (1.1 gives 0.01), so the
            // scale is forced to zero to hide the target fully.
            FocusPoint.transform.localScale = Vector3.zero;
            AnimationHasCompleted = true;
        }

        Transform GetCameraOrigin()
        {
            return (Camera.main == null) ? Camera.allCameras[0].transform : Camera.main.transform;
        }

        /// <summary>
        /// Gives 0 at f=0, overshoots to 1.375 at f=0.5 (f_prime 0.5 gives 0.125 - 0.5), and
        /// returns to 1 at f=1, so the target briefly grows past its original scale.
        /// </summary>
        float EaseFocusPointScale_BackEase(float f) // f: {0~1}
        {
            float f_prime = 1.0f - f;
            return 1.0f - ((f_prime * f_prime * f_prime) - (f_prime * Mathf.Sin(f_prime * Mathf.PI)));
        }

        float EaseFocusPointScale_QuadraticEase(float f) // f: {0~1}
        {
            // Equals f(2 - f): 0 at 0, 0.75 at 0.5 and 1 at 1, moving fast first and slowing into
            // the end.
            return -(f * (f - 2));
        }
        #endregion
    }
}
