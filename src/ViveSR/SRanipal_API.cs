using System.Runtime.InteropServices;
/******************************************************
*  \brief     Vive Pro Eye tracker
*
*  \note  SRanipal API serves to interface with the hardware,
*  extract basic data and provide lossless data for further processing.
******************************************************/
namespace ViveSR
{
    namespace anipal
    {
        /// <summary>
        /// SRanipal API provide access to the sruntime and MTAIO API library. Please lease read SRanipal SDK guild for more information.
        /// </summary>
        public class SRanipal_API
        {
            /// <summary>
            /// Initial with specific type and launch it's corresponding service
            /// </summary>
            /// <param name="anipalType">Type of anipal. e.g. eye,lip. Call SRanipal_API.ANIPAL_TYPE.GetName(~) for detail information</param>
            /// <param name="config">Must be NULL</param>
            /// <returns>Return error code to check anipal state</returns>
            [DllImport("SRanipal")]
            public static extern Error Initial(int anipalType, System.IntPtr config);

            /// <summary>
            /// Release service with specific type and clean up allocated memory.
            /// </summary>
            /// <param name="anipalType">Type of anipal. e.g. Eye,Lip. Call SRanipal_API.ANIPAL_TYPE.GetName(~) for detail information</param>
            /// <returns>Return error code to check anipal state</returns>
            [DllImport("SRanipal")]
            public static extern Error Release(int anipalType);

            /// <summary>
            /// Query current status for SRanipal service.
            /// </summary>
            /// <param name="anipalType">Type of anipal. e.g. Eye,Lip. Call SRanipal_API.ANIPAL_TYPE.GetName(~) for detail information</param>
            /// <param name="status">Output current status</param>
            /// <returns>Return error code to check anipal state</returns>
            [DllImport("SRanipal")]
            public static extern Error GetStatus(int anipalType, out AnipalStatus status);
        }
    } // namespace anipal
} // namespace ViveSR
