/*
 * Switches eye tracking from the keyboard, checked every frame: Space turns it off and 0 turns it
 * on. Each key first opens a runtime connection, then applies the setting and logs the result.
 */
using UnityEngine;
using ViveSR.anipal.Eye;

namespace ViveSR.anipal.Eye
{
    public class SRanipal_EyeTrackingSettingSample : MonoBehaviour
    {
        void Update()
        {
            Error error = Error.WORK;
            if (Input.GetKeyDown(KeyCode.Space))
            {
                // Only the SetEyeTrackingState result is logged; the next line replaces this
                // return value.
                error = SRanipal_Internal_API.CreateRuntimeConnection();
                error = SRanipal_EyeTrackingSetting.SetEyeTrackingState(false);
                Debug.Log("Disable Eye Tracking: " + error);
            }
            if (Input.GetKeyDown(KeyCode.Alpha0))
            {
                error = SRanipal_Internal_API.CreateRuntimeConnection();
                error = SRanipal_EyeTrackingSetting.SetEyeTrackingState(true);
                Debug.Log("Enable Eye Tracking: " + error);
            }
        }
    }
}
