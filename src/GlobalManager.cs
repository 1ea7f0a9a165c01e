/*
 * Holds state that is static and shared across scenes: the image targets by name, activation and
 * version flags, and the names of the current and next scene. SaveFinishState marks a mode as
 * loaded in PlayerPrefs.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalManager : UnityAllSceneSingleton<GlobalManager>
{
    /// <summary>
    /// Keyed by image target name; Program.Game reads "globe_globe_front" from it.
    /// </summary>
    public static Dictionary<string, GameObject> ImageTargetsDic = new Dictionary<string, GameObject>();

    public static string deviceUniqueId
    {
        get { return SystemInfo.deviceUniqueIdentifier; }
    }

    public static bool getUserActive = false;
    public static bool VerifyFlag = false;
    public static bool UseLocalResult = false;
    public static string auditFlag = string.Empty;
    public static bool newVersionUpdate = false;
    /// <summary>
    /// SceneMgr.ChangeScene overwrites nextSceneName; currentSceneName stays empty until a scene is
    /// recorded in it, and Program waits for it to read "SceneMainMenu".
    /// </summary>
    public static string nextSceneName = "SceneMainMenu";
    public static string currentSceneName = string.Empty;
    public static bool firstInMain = true;

    /// <summary>
    /// 记录模式已加载完成
    /// </summary>
    public void SaveFinishState(string mode)
    {
        // The key is the mode name plus "_finish", e.g. "mode1_finish" for the earth-moon mode.
        PlayerPrefs.SetInt(mode + "_finish", 1);
    }
}
