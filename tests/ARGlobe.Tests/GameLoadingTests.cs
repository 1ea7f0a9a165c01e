/*
 * Tests how entering SceneGame through SceneLoading fetches mode packages from the loopback server
 * into the data folder and loads the image targets. Only the modes and language packs in use are
 * fetched. With a newer file list, only files whose md5 changed are fetched again. A saved config
 * lets the game load without versioned requests, and a missing one shows a box that leads back to
 * the main menu. ServeVersion11 rewrites the served files.xml from files_v1_1.xml.
 */
using System.IO;
using System.IO.Compression;
using EasyAR;
using UnityEngine;
using Xunit;

public class GameLoadingTests : AppTest
{
    private void LoadGame()
    {
        StartApp();
        ChangeScene("SceneGame", true);
    }

    /// <summary>The server publishes version 1.1 (files_v1_1.xml: the earth's description changed), with the md5s of the files given changed too.</summary>
    private void ServeVersion11(params string[] changedFiles)
    {
        string xml = File.ReadAllText(Path.Combine(Served, "files_v1_1.xml"));
        foreach (string file in changedFiles)
        {
            // Finds the md5 attribute that follows the file's path entry and sets its first
            // character to 0; e.g. md5="ab…" becomes md5="0b…".
            int at = xml.IndexOf("md5=\"", xml.IndexOf("path=\"" + file + "\"")) + 5;
            xml = xml.Substring(0, at) + "0" + xml.Substring(at + 1);
        }
        // Overwrites the files.xml that the server answers with.
        File.WriteAllText(Path.Combine(Served, "files.xml"), xml);
    }

    [Fact]
    public void GameLoadsThroughSceneLoading()
    {
        LoadGame();

        Assert.True(File.Exists(Path.Combine(Data, "mode0", "earth")));
        Assert.True(File.Exists(Path.Combine(Data, "mode1", "earthmoon")));
        Assert.True(File.Exists(Path.Combine(Data, "arglobe", "buildresources", "data", "earth", "earth_desc")));
        // Mode2 and the English data pack are not in use here, so they must not be fetched.
        Assert.DoesNotContain("/v1_0/mode2/solarsystem", Requests);
        Assert.DoesNotContain("/v1_0/arglobe/buildresources/en_data.zip", Requests);
        Assert.True(File.Exists(Path.Combine(Data, AppConst.localFilesXml)));
        // Only the local file list may remain in the data folder after loading.
        Assert.False(File.Exists(Path.Combine(Data, AppConst.remoteFilesXml)));

        ImageTrackerBaseBehaviour tracker = ARBuilder.Instance.ImageTrackerBehaviours[0];
        EasyImageTargetBehaviour[] targets = Object.FindObjectsOfType<EasyImageTargetBehaviour>();
        // Sorted, so the check does not depend on dictionary order.
        Assert.Equal(new[] { "globe_globe_back", "globe_globe_front", "solar_solar_card" }, new System.Collections.Generic.SortedSet<string>(ResourcesManager.Instance.imageTargetDic.Keys));
        Assert.Equal(3, targets.Length);
        Assert.All(targets, t => Assert.Equal(t.Name, t.Target.Name));

        Assert.NotNull(GameObject.Find("earth_temp").transform.Find("mode0"));
        Assert.Equal(1, PlayerPrefs.GetInt("mode0_finish"));
        Assert.True(Loaded("SceneGame"));
        Assert.False(Loaded("SceneLoading"));
    }

    [Fact]
    public void OnlyChangedFilesFetchTheirPackages()
    {
        LoadGame();
        ServeVersion11("mode1/earthmoon");
        // Restart keeps the data folder, so the second load compares the saved list with version
        // 1.1.
        Restart();
        Requests.Clear();

        LoadGame();

        // data.zip carries the earth's changed description and earthmoon has its altered md5;
        // earth's md5 is unchanged, so it is not fetched.
        Assert.Contains("/v1_1/arglobe/buildresources/data.zip", Requests);
        Assert.Contains("/v1_1/mode1/earthmoon", Requests);
        Assert.DoesNotContain("/v1_1/mode0/earth", Requests);
        // The saved description now holds the version 1.1 text.
        Assert.Contains("自转", ResourcesManager.Instance.LoadFileFromAssetBundle<TextAsset>("arglobe/buildresources/data/earth/earth_desc", "earth_desc").text);
    }

    [Fact]
    public void LanguagePacksAreFetchedForTheLanguageInUse()
    {
        Application.systemLanguage = SystemLanguage.English;

        LoadGame();

        Assert.Contains("/v1_0/arglobe/buildresources/en_data.zip", Requests);
        Assert.Contains("/v1_0/arglobe/buildresources/en_ui.zip", Requests);
        // The English pack is added to mode1's list of packages.
        Assert.Contains("arglobe/buildresources/en_data", ResourcesManager.Instance.modeDic["mode1"]);
    }

    [Fact]
    public void WithoutANewVersionTheGameLoadsFromTheSavedConfig()
    {
        LoadGame();
        Restart();
        Requests.Clear();

        LoadGame();

        // The log line shows the saved config was read, and no versioned path was requested.
        Assert.True(Logged("本地加载config.xml 这个文件"));
        Assert.DoesNotContain(Requests, r => r.StartsWith("/v1_"));
        Assert.NotNull(GameObject.Find("earth_temp").transform.Find("mode0"));
    }

    [Fact]
    public void WithoutTheSavedConfigTheBoxLeadsBackToTheMainMenu()
    {
        LoadGame();
        Restart();
        StartApp();
        // The saved config is deleted after the menu is open, so the game scene finds no local
        // config.
        File.Delete(Path.Combine(Data, "config.xml"));

        SceneMgr.Instance.StartCoroutine(SceneMgr.Instance.ChangeScene("SceneGame", true));
        Run(() => Box() != null, "the message box");
        Assert.Equal("本地文件错误，请联网重新下载", Box().Message);

        // Confirming the box leads back to the main menu, and the next ChangeScene then loads the
        // game.
        EngineHost.ClickGUIButton("确定");
        Run(() => Loaded("SceneMainMenu") && !Loaded("SceneLoading"), "the main menu");
        ChangeScene("SceneGame", true);
        Assert.NotNull(GameObject.Find("earth_temp").transform.Find("mode0"));
    }

    [Fact]
    public void APackageThatTwoListEntriesNameAndAMarkerWithoutPrefabStillLoadTheGame()
    {
        string config = Path.Combine(Served, "config.xml");
        // Names mode1 a second time in the config's others list and adds a marker image that has
        // no prefab to the globe zip.
        File.WriteAllText(config, File.ReadAllText(config).Replace("<others></others>", "<others><file path=\"mode1\" /></others>"));
        using (ZipArchive zip = ZipFile.Open(Path.Combine(Served, "ImageTargets", "globe.zip"), ZipArchiveMode.Update))
        {
            zip.CreateEntry("globe_side.jpg");
        }

        LoadGame();

        // The package that is named twice is downloaded only once.
        Assert.Single(Requests, r => r == "/v1_0/mode1/earthmoon");
        Assert.Equal(3, ResourcesManager.Instance.imageTargetDic.Count);
        // The missing prefab for globe_side is logged, yet all three targets still load.
        Assert.True(Logged("path=Prefabs/ImageTargets/globe_side"));
    }
}
