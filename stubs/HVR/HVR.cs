// Stand-in for the HVR runtime (namespace HVR): init, shutdown and its settings store, where a
// key that was never set answers with an error. The store outlives a shutdown, as the runtime's
// settings do.
using System.Collections.Generic;

namespace HVR
{
    public enum EHVRErrorCode { None = 0 }
    public enum EHVRApplicationType { VRApplication_Other = 0, VRApplication_Scene = 1, VRApplication_Overlay = 2 }
    public enum EHVRSettingsError { None = 0, UnsetSettingHasNoDefault = 1 }

    public class CHVRSettings
    {
        public bool GetBool(string section, string key, ref EHVRSettingsError error)
        {
            bool value;
            error = HVRClass.Store.TryGetValue(section + "/" + key, out value) ? EHVRSettingsError.None : EHVRSettingsError.UnsetSettingHasNoDefault;
            return value;
        }

        public void SetBool(string section, string key, bool value, ref EHVRSettingsError error)
        {
            HVRClass.Store[section + "/" + key] = value;
            error = EHVRSettingsError.None;
        }
    }

    public static class HVRClass
    {
        /// <summary>The runtime's settings, by "section/key".</summary>
        public static readonly Dictionary<string, bool> Store = new Dictionary<string, bool>();

        /// <summary>Null until Init and after Shutdown.</summary>
        public static CHVRSettings Settings { get; private set; }

        public static void Init(ref EHVRErrorCode error, EHVRApplicationType type)
        {
            Settings = new CHVRSettings();
            error = EHVRErrorCode.None;
        }

        public static void Shutdown() { Settings = null; }
    }
}
