/*
 * Holds static build identity: the branch, the build variant, service identifiers, build numbers
 * read from FSim and a display version string composed by Init.
 */
using TangoSim;
using UnityEngine;
using Vexe.Runtime.Types;

public class FVersionInfo {
    protected static string mVersionString;

    [DoNotToString]
    public static string BuildVariant = "worldwide";

    [DoNotToString]
    public static string GooglePlayPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

    [DoNotToString]
    public static string FacebookAppID = "YOUR_FACEBOOK_APP_ID";

    [DoNotToString]
    public static string FacebookDisplayName = "Hero Academy 2";

    [DoNotToString]
    public static string Branch = "unset";

    public static int BuildNumber {
        get {
            return FSim.BuildNumber;
        }
    }

    public static int CoreBuildNumber {
        get {
            return FSim.CoreBuildNumber;
        }
    }

    /// <summary>
    /// The core build number with a fixed suffix, e.g. 789 becomes "789-final".
    /// </summary>
    public static string CompoundCoreBuildNumber {
        get {
            string text = FVersionInfo.CoreBuildNumber.ToString();
            text += "-final";
            return text;
        }
    }

    /// <summary>
    /// Must run before GetVersionString can return a real value; e.g. version "1.2.3" and build 456
    /// give "1.2.3 (456)".
    /// </summary>
    public static void Init() {
        FVersionInfo.Branch = FSim.Branch;
        FVersionInfo.mVersionString = FSim.VersionNumberString;
        FVersionInfo.mVersionString = FVersionInfo.mVersionString + " (" + FVersionInfo.BuildNumber;
        FVersionInfo.mVersionString = FVersionInfo.mVersionString + ")";
    }

    public static string GetVersionString() {
        // Before Init runs, the field is null and a placeholder text is returned.
        if (FVersionInfo.mVersionString == null) {
            return "(unknown)";
        }
        return FVersionInfo.mVersionString;
    }
}
