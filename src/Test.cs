/*
 * Switches a calibration object and a list of overlay components on or off together;
 * EnableCalibration activates both, and DisableCalibration deactivates both, so each overlay's
 * enabled flag matches the object's active state.
 */
using System.Collections.Generic;
using UnityEngine;
using Vive.Plugin.SR;

public class Test : MonoBehaviour
{
    public List<ViveSR_Experience_Overlay> overlays;
    public GameObject calibration;

    public void EnableCalibration()
    {
        calibration.SetActive(true);
        foreach (ViveSR_Experience_Overlay overlay in overlays)
            overlay.enabled = true;
    }

    public void DisableCalibration()
    {
        calibration.SetActive(false);
        foreach (ViveSR_Experience_Overlay overlay in overlays)
            overlay.enabled = false;
    }
}
