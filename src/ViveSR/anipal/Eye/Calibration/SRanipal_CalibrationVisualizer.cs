/*
 * Holds scene references for the calibration UI, which the states switch on and off directly, plus
 * the handle's starting local position captured at Start.
 */
using UnityEngine;

namespace ViveSR.anipal.Eye.Calibration
{
    public class SRanipal_CalibrationVisualizer : MonoBehaviour
    {
        public static SRanipal_CalibrationVisualizer instance;

        // Pos & IPD Calibration
        public GameObject canvas;
        public GameObject posGuide;
        public GameObject ipdGuide;
        public GameObject hmdWhite;
        public GameObject hmdBlue;
        public GameObject arrowUp;
        public GameObject arrowDown;
        public GameObject posCheck;
        public GameObject hmdProgress;
        public GameObject ipdProgress;
        public Animator hmdBar;
        public Animator ipdBar;
        public GameObject clockwise;
        public GameObject antiClockwise;
        public GameObject handleWhite;
        public GameObject handleBlue;
        public GameObject ipdCheck;
        public ParticleSystem positionCheckParticle;
        public ParticleSystem ipdCheckParticle;

        // Eye Calibration
        public GameObject instructionBoard;
        public GameObject hint;
        public GameObject success;
        public GameObject failed;

        public AnimationCurve handleCurve;
        public Vector3 handleInitPosition;

        private void Start()
        {
            // Replaces any value set in the inspector with handleWhite's local position when the
            // scene starts.
            handleInitPosition = handleWhite.transform.localPosition;
        }

        public void HideVisualizer()
        {
            // Only the canvas and instruction board are turned off; hint, success and failed keep
            // their own active flags until State_Ready resets them.
            canvas.SetActive(false);
            instructionBoard.SetActive(false);
        }
    }
}
