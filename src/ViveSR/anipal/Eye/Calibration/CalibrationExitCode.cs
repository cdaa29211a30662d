namespace ViveSR.anipal.Eye.Calibration
{
    /// <summary>
    /// The exit code of eye calibration.
    /// </summary>
    /// <note> This exit code corresponds to System.ExitCode.
    ///        https://docs.microsoft.com/en-us/dotnet/api/system.environment.exitcode?view=net-5.0
    ///        for more details.
    /// </note>
    public enum CalibrationExitCode
    {
        /// <summary>
        /// The calibration is already running.
        /// </summary>
        CALIBRATION_IS_ALREADY_RUNNING = 2001,
        /// <summary>
        /// OpenVR Dashboard is activated.
        /// </summary>
        OPENVR_DASHBOARD_ACTIVATED,
        /// <summary>
        /// OpenVR initialization failed.
        /// </summary>
        OPENVR_INIT_FAILED,
        /// <summary>
        /// OpenVR overlay already exists.
        /// </summary>
        OPENVR_OVERLAY_ALREADY_EXISTS,
        /// <summary>
        /// Failed to create an OpenVR overlay.
        /// </summary>
        OPENVR_OVERLAY_CREATE_FAILED,
        /// <summary>
        /// OpenVR overlay interface is invalid.
        /// </summary>
        OPENVR_OVERLAY_INTERFACE_INVALID,
        /// <summary>
        /// OpenVR is quited.
        /// </summary>
        OPENVR_QUIT,
    }
}
