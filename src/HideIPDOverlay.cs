/*
 * Sets the dashboard blockIPDOverlay setting to true while this component is enabled and to false
 * when it is disabled.
 */
using UnityEngine;

public class HideIPDOverlay : MonoBehaviour
{
    void OnEnable()
    {
        HVRManager.HVRSettingsSetBool("hvr_dashboard", "blockIPDOverlay", true);
    }

    void OnDisable()
    {
        HVRManager.HVRSettingsSetBool("hvr_dashboard", "blockIPDOverlay", false);
    }
}
