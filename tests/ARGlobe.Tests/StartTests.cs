/*
 * Tests the start sequence from SceneLoading to the main menu. It checks the files fetched into
 * the data folder, the activation request and the update flag, which comes from comparing the
 * saved version with the served one. When the server or a list cannot be reached a message box
 * appears, and its button retries the check. SceneManager_LoadFirst loads SceneLoading without
 * waiting, for tests in which the start stops at a box.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class StartTests : AppTest
{
    [Fact]
    public void StartChecksDownloadsAndOpensTheMainMenu()
    {
        StartApp();

        Assert.True(File.Exists(Path.Combine(Data, "ImageTargets", "globe", "globe_front.jpg")));
        Assert.True(File.Exists(Path.Combine(Data, "ImageTargets", "solar", "solar_card.jpg")));
        Assert.True(File.Exists(Path.Combine(Data, "files.xml")));
        Assert.True(File.Exists(Path.Combine(Data, "config.xml")));
        // The activation request carries the device id, android as the platform and globe as the
        // product.
        Assert.Contains("/license/activate.json?id=" + SystemInfo.deviceUniqueIdentifier + "&platform=android&product=globe", Requests);
        Assert.True(Loaded("SceneMainMenu"));
        Assert.False(Loaded("SceneLoading"));
    }

    [Theory]
    [InlineData("1.0", false)]
    [InlineData("0.9", true)]
    public void OnlyANewVersionSetsTheUpdateFlag(string savedVersion, bool update)
    {
        // Saves a local list that differs from the served one only in its version.
        string list = File.ReadAllText(Path.Combine(Served, "files.xml")).Replace("<files version=\"1.0\"", "<files version=\"" + savedVersion + "\"");
        File.WriteAllText(Path.Combine(Data, AppConst.localFilesXml), list);

        StartApp();

        // The flag is private, so it is read by reflection; 0.9 saved against 1.0 served sets it,
        // and 1.0 does not.
        FieldInfo flag = typeof(ResourcesManager).GetField("updateResourceFlag", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Equal(update, (bool)flag.GetValue(ResourcesManager.Instance));
    }

    [Fact]
    public void WithoutServerOrSavedFilesTheBoxTriesAgain()
    {
        StopServer();
        // Loads without waiting, since with no server the main menu never comes.
        SceneManager_LoadFirst();
        Run(() => Box() != null, "the message box");
        Assert.Equal("检测资源失败，请检查网络", Box().Message);

        EngineHost.ClickGUIButton("确定");
        EngineHost.Frame();
        Run(() => Box() != null, "the box of the second try");
        // The line that starts the check is logged twice: once at start and once for the retry.
        Assert.Equal(2, EngineHost.Logs.FindAll(l => l == "资源更新检测 开始").Count);
        Assert.False(Loaded("SceneMainMenu"));
    }

    [Fact]
    public void AModeListThatFailsToDownloadShowsTheBoxThatTriesAgain()
    {
        string config = Path.Combine(Served, "config.xml");
        // Moving config.xml aside makes its download fail while the rest of the server still
        // answers.
        File.Move(config, config + ".bak");
        SceneManager_LoadFirst();
        Run(() => Box() != null, "the message box");
        Assert.Equal("检测资源失败，请检查网络", Box().Message);

        // Putting it back before the click lets the retry succeed and reach the menu.
        File.Move(config + ".bak", config);
        EngineHost.ClickGUIButton("确定");
        Run(() => GlobalManager.currentSceneName == "SceneMainMenu", "the main menu");
        Assert.True(ResourcesManager.Instance.modeDic.ContainsKey("mode0"));
    }

    [Fact]
    public void WithoutServerTheSavedListsReachTheMainMenu()
    {
        // Saved file and target lists with no server: the start uses them, sets UseLocalResult and
        // leaves VerifyFlag false.
        File.Copy(Path.Combine(Served, "files.xml"), Path.Combine(Data, AppConst.localFilesXml));
        Directory.CreateDirectory(Path.Combine(Data, "ImageTargets"));
        File.Copy(Path.Combine(Served, "ImageTargets", "imagetargets.xml"), Path.Combine(Data, "ImageTargets", "imagetargets.xml"));
        StopServer();

        StartApp();

        Assert.Equal(new[] { "globe", "solar" }, ResourcesManager.Instance.imageTargetNamesList);
        Assert.True(GlobalManager.UseLocalResult);
        Assert.False(GlobalManager.VerifyFlag);
    }

    [Fact]
    public void TheSecondVisitToTheMainMenuSkipsTheCheck()
    {
        StartApp();
        int asked = Requests.Count;

        ChangeScene("SceneMainMenu", true);

        // The second visit makes no new request.
        Assert.Equal(asked, Requests.Count);
        Assert.Equal("SceneMainMenu", GlobalManager.currentSceneName);
    }

    [Fact]
    public void TheActivationAnswerIsKept()
    {
        StartApp();

        Assert.False(GlobalManager.VerifyFlag);
        Assert.False(GlobalManager.UseLocalResult);
        // The activation answer is stored under "VerifyFlag" plus the channel; reading it with a
        // default of 1 shows that the saved 0 was found.
        Assert.True(PlayerPrefs.HasKey("VerifyFlag" + AppConst.Channel));
        Assert.Equal(0, PlayerPrefs.GetInt("VerifyFlag" + AppConst.Channel, 1));
    }

    private static void SceneManager_LoadFirst()
    {
        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("SceneLoading", UnityEngine.SceneManagement.LoadSceneMode.Single);
    }
}
