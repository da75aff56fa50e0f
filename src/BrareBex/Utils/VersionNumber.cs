using System.Reflection;
using UnityEngine;

namespace BrareBex.Utils
{
    /// <summary>
    /// This MonoBehaviour's purpose is to fetch and store the build version number created by the Unity's Player Settings.
    /// Version Number Mapping:
    /// Major = Development Milestone
    /// Minor = Beta Release (Increase with each release during beta process)
    /// Build = Internal Release
    /// 
    /// Note: That this version number should never be higher than the one inside of the Unity Player Settings.
    /// </summary>
    public class VersionNumber : SELDELOR.Utils.Singleton<VersionNumber>
    {
        /// <summary>
        /// Version Number from the Unity Player Settings. 
        /// </summary>
        System.Version sysVersion;
        /// <summary>
        /// Version number in the format 'Major.Minor.Build'. 
        /// </summary>
        string version = string.Empty;

        /// <summary>
        /// Keeps this object alive across scene loads so the cached version stays available. The
        /// version comes from the executing assembly's name.
        /// </summary>
        protected void Awake()
        {
            Object.DontDestroyOnLoad(this);

            // Until Awake runs, sysVersion stays null and every accessor below uses its fallback.
            sysVersion = Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Version Number from the Unity Player Settings.
        /// </summary>
        public string Version
        {
            // Formats once and caches the result, e.g. 2.3.45. An empty result is not cached, so a
            // read before Awake is retried on the next call.
            get
            {
                if (string.IsNullOrEmpty(version) && sysVersion != null)
                    version = string.Format("{0}.{1}.{2}", sysVersion.Major, sysVersion.Minor, sysVersion.Build);

                return version;
            }
        }

        /// <summary>
        /// The Version Number for the current development stage. 
        /// Values:
        /// 1: Pre-Alpha
        /// 2: Alpha
        /// 3: Beta
        /// 4: Demo
        /// 5: Release
        /// 6: Post-Release
        /// 7: Post-Release (Live)
        /// </summary>
        public int Major
        {
            // Falls back to 1 (Pre-Alpha) when read before Awake.
            get
            {
                if (sysVersion != null)
                    return sysVersion.Major;

                return 1;
            }
        }

        /// <summary>
        /// Version number of each Beta Release.
        /// </summary>
        public int Minor
        {
            get
            {
                if (sysVersion != null)
                    return sysVersion.Minor;

                return 1;
            }
        }

        /// <summary>
        /// Version number of each Internal Release.
        /// </summary>
        public int Build
        {
            get
            {
                if (sysVersion != null)
                    return sysVersion.Build;

                // Fallback used only before Awake, when no assembly version has been read yet.
                return 1111;
            }

        }
    }
}
