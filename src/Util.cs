using UnityEngine;

public static class Util
{
    public static string PersistentDataPath
    {
        get { return Application.persistentDataPath + "/"; }
    }

    public static string SourceWebUrl
    {
        get { return AppConst.ServerRoot; }
    }

    public static string GetStreamingAssetsPath()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return Application.streamingAssetsPath;
        }
        return "file://" + Application.streamingAssetsPath;
    }
}
