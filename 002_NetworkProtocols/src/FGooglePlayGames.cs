/*
 * Static bridge to Java methods on Unity's current Android activity through JNI. Init must run
 * first, because it fetches the activity that every call uses. IsAvailable and IsAuthenticated are
 * set from outside and gate each call: login needs availability, reports and logout need
 * authentication, and the UI calls request sign-in instead when the user is not authenticated.
 */
using System;
using UnityEngine;

public class FGooglePlayGames {
  protected static AndroidJavaObject mActivity = null;

  public static bool IsAvailable { get; set; }

  protected static bool sAuthenticated = false;
  public static bool IsAuthenticated {
    get { return sAuthenticated; }
    set {
      if (value != sAuthenticated) {
        sAuthenticated = value;
      }
    }
  }

  public static void Init() {
    var jcUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
    mActivity = jcUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

    CallVoidMethod("initGooglePlayGames");
  }

  public static void Login() {
    if (IsAvailable == false) return;
    CallVoidMethod("authGooglePlay");
  }

  public static void Logout() {
    if (IsAuthenticated == false) return;
    CallVoidMethod("signOutGooglePlay");
  }

  public static void ShowAchievementsUI() {
    // When not signed in, this only requests authentication; the caller must call again to show
    // the UI.
    if (IsAuthenticated == false) {
      if (IsAvailable == true) {
        CallVoidMethod("authGooglePlay");
      }
      return;
    }

    CallVoidMethod("showGooglePlayAchievements");
  }

  public static void ShowLeaderboardUI() {
    if (IsAuthenticated == false) {
      if (IsAvailable == true) {
        CallVoidMethod("authGooglePlay");
      }
      return;
    }

    CallVoidMethod("showGooglePlayLeaderboards");
  }

  public static void ReportProgress(string achievementID, float progress) {
    if (IsAuthenticated == false) return;

    jvalue[] jargs = new jvalue[2];
    // NewStringUTF creates a Java string; the slots l and f match the "(Ljava/lang/String;F)V"
    // signature.
    jargs[0].l = AndroidJNI.NewStringUTF(achievementID);
    jargs[1].f = progress;

    CallVoidMethod("publishGooglePlayAchievement", "(Ljava/lang/String;F)V", jargs);
  }

  public static void ReportScore(string leaderboardID, long score) {
    if (IsAuthenticated == false) return;

    jvalue[] jargs = new jvalue[2];
    jargs[0].l = AndroidJNI.NewStringUTF(leaderboardID);
    // Slot j carries the Java long that the "J" in the signature expects.
    jargs[1].j = score;

    CallVoidMethod("reportLeaderboardScore", "(Ljava/lang/String;J)V", jargs);
  }

  private static void ServiceReadyEvent() {
    FAchievementManager.OnUserAuthenticated();
  }

  /// <summary>
  /// No-argument overload using the void signature "()V".
  /// </summary>
  protected static void CallVoidMethod(string methodName) { CallVoidMethod(methodName, "()V", new jvalue[] { } ); }
  protected static void CallVoidMethod(string methodName, string signature, jvalue[] args) {
    // The method ID is looked up by name and signature on every call; mActivity must already be
    // set by Init.
    IntPtr methodID = AndroidJNIHelper.GetMethodID(mActivity.GetRawClass(), methodName, signature);
    AndroidJNI.CallVoidMethod(mActivity.GetRawObject(), methodID, args);
  }
}
