/*
 * Unity component storing build metadata and options, with a combined version string and a
 * bit-flag test.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProjectConfig : MonoBehaviour {
    public int LastBuildVersion;
    public string LastBuildMachine;
    public string LastBuildUser;
    public string BuildDate;
    public string Version;
    public List<Language> Languages;
    public BuildFlags Flags;
    public Quality MaxQuality = Quality.Fantastic;
    public BuildTargetGroupDaldeRio TargetPlatform;
    public string BundleID;

    /// <summary>
    /// Example: Version "1.4" and LastBuildVersion 37 give "1.4.37".
    /// </summary>
    public string FullVersion { get { return string.Format("{0}.{1}", Version, LastBuildVersion); } }

    public bool HasFlag(BuildFlags flag) {
        // True if any bit of flag is set in Flags, so a combined mask passes on a single bit; a
        // zero flag returns false.
        return (Flags & flag) != 0;
    }
}
