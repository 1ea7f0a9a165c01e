/*
 * Tests the licence scene. A scanned code of the right kind is checked on the server with the
 * device id and the location. The refusal appears in a box in the language in use, and that box
 * allows another scan. A code of the wrong kind is refused without a request, and a second scan
 * while one is running is dropped. No network, or Android's back key, leads back to the main menu.
 * Checks counts the check requests the server recorded.
 */
using UnityEngine;
using Xunit;

public class VerificationTests : AppTest
{
    private SceneVerification OpenVerification()
    {
        StartApp();
        ChangeScene("SceneVerification", true);
        return SceneVerification.Instance;
    }

    private int Checks()
    {
        // Locks Requests, since the server adds to it from another thread.
        lock (Requests) return Requests.FindAll(r => r.StartsWith("/license/check.json")).Count;
    }

    [Fact]
    public void TheLicenceServerRefusesTheCodeAndTheBoxAllowsARescan()
    {
        SceneVerification scene = OpenVerification();
        // Waits for the city from BaiduIPLocation, because the check request carries the location.
        Run(() => BaiduIPLocation._instance.getCity != string.Empty, "the location");

        scene.StartCoroutine(scene.connetServer("ARGLOBE-0001"));
        Run(() => Box() != null, "the answer");

        Assert.Equal("这个二维码无效", Box().Message);
        // The location is sent URL-encoded as UTF-8.
        Assert.Contains("/license/check.json?id=" + GlobalManager.deviceUniqueId + "&sn=ARGLOBE-0001&product=globe&channel=official"
            + "&country=%E4%B8%AD%E5%9B%BD&province=%E5%B9%BF%E4%B8%9C%E7%9C%81&city=%E6%B7%B1%E5%9C%B3%E5%B8%82", Requests);
        Assert.False(GlobalManager.VerifyFlag);

        EngineHost.ClickGUIButton("确定");
        EngineHost.Frame();
        // After a frame the confirmed box has closed.
        Assert.Null(Box());
        scene.StartCoroutine(scene.connetServer("ARGLOBE-0002"));
        // The second scan sends a second check and gets its own answer.
        Run(() => Checks() == 2 && Box() != null, "the second answer");
    }

    [Fact]
    public void TheRefusalIsShownInTheLanguageInUse()
    {
        Application.systemLanguage = SystemLanguage.English;
        SceneVerification scene = OpenVerification();

        scene.StartCoroutine(scene.connetServer("ARGLOBE-0001"));
        Run(() => Box() != null, "the answer");

        Assert.Equal("This QR code is invalid", Box().Message);
    }

    [Fact]
    public void ACodeOfTheWrongKindAsksForTheRightOneWithoutTheServer()
    {
        SceneVerification scene = OpenVerification();

        scene.StartCoroutine(scene.connetServer("WIFI-0001"));

        // The box is already there, with no frame run, and no check request has been made.
        Assert.Equal("请扫描正确的二维码", Box().Message);
        Assert.Equal(0, Checks());
    }

    [Fact]
    public void ASecondScanWhileOneRunsIsIgnored()
    {
        SceneVerification scene = OpenVerification();

        scene.StartCoroutine(scene.connetServer("ARGLOBE-0001"));
        scene.StartCoroutine(scene.connetServer("ARGLOBE-0002"));
        Run(() => Box() != null, "the answer");
        // Ten more frames give a second scan time to send a request, which must not happen.
        Frames(10);

        Assert.Equal(1, Checks());
    }

    [Fact]
    public void ANetworkErrorIsLoggedAndAllowsAnotherScan()
    {
        SceneVerification scene = OpenVerification();
        StopServer();

        scene.StartCoroutine(scene.connetServer("ARGLOBE-0001"));
        // A failed request logs getData.error=, and the scene still takes the next scan.
        Run(() => Logged("getData.error="), "the error");
        scene.StartCoroutine(scene.connetServer("ARGLOBE-0002"));
        Run(() => EngineHost.Logs.FindAll(l => l.StartsWith("getData.error=")).Count == 2, "the second try");
    }

    [Theory]
    [InlineData("确定")]
    [InlineData("取消")]
    public void WithoutNetworkEitherButtonLeadsToTheMainMenu(string button)
    {
        StartApp();
        // The network goes away after the start, so only the verification scene sees it.
        Application.internetReachability = NetworkReachability.NotReachable;
        ChangeScene("SceneVerification", true);
        Frames(1);
        Assert.Equal("当前网络不可用,应用程序需要联网进行验证", Box().Message);

        EngineHost.ClickGUIButton(button);
        Run(() => Loaded("SceneMainMenu") && !Loaded("SceneVerification"), "the main menu");
    }

    [Fact]
    public void AndroidsBackKeyLeadsToTheMainMenu()
    {
        OpenVerification();
        Application.platform = RuntimePlatform.Android;

        Input.PressKey(KeyCode.Escape);
        Run(() => Loaded("SceneMainMenu") && !Loaded("SceneVerification"), "the main menu");
    }
}
