/// <summary>
/// 应用常量；服务器地址都由ServerRoot得出
/// </summary>
public static class AppConst
{
    public static string ServerRoot = "http://127.0.0.1:8765/";

    /// <summary>
    /// The two mode names are also the names Scenes gives the mode objects under earthRoot, so they
    /// must match.
    /// </summary>
    public const string ModeName_EarthMoon = "mode1";
    public const string ModeName_SolarSystem = "mode2";

    public const string ActivatePackageType = "ARGLOBE";
    public const string ProductType = "globe";
    public const string Channel = "official";
    public const string UserActivate = "user_activate";

    public const string localFilesXml = "local_files.xml";
    public const string remoteFilesXml = "files.xml";
    public const string imageTargetsXml = "imagetargets.xml";

    /// <summary>
    /// These are static fields rather than constants, so their values can be replaced while the app
    /// runs.
    /// </summary>
    public static string ResourcesVersion = "v1_0";
    public static string BuildVersion = "1.0.0";
    public static string RemoteBuildVersion = "1.0.0";

    //激活查询，后面接设备id
    public static string testDataPath
    {
        // The URLs are properties and are built at each read, so reassigning ServerRoot changes
        // them straight away; the caller appends the device id after "id=".
        get { return ServerRoot + "license/activate.json?id="; }
    }

    //二维码验证，后面接设备id
    public static string testScanPath
    {
        get { return ServerRoot + "license/check.json?id="; }
    }

    //IP定位
    public static string IPLocationUrl
    {
        get { return ServerRoot + "location.json"; }
    }
}
