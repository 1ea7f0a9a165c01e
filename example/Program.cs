// The program's start, doing the host's part: it registers the scene builders, sets the data folder,
// opens SceneLoading as the first scene and runs frames until the main menu has opened (or a time limit
// passes). The engine's log goes to the console; lines of the host's own begin with [host].
//   dotnet run --project example [-- [--clean] [EN] [menu] [verify] [game]]
// menu: stays on the main menu a while (the mode bar, the exhibition button, the clouds);
// verify: opens SceneVerification and hands it a scanned code of each kind, as the scanner would;
// game: goes to SceneGame through SceneLoading, as the main menu's buttons do, shows and hides a marker
// and clicks the earth button.
using System;
using System.IO;
using EasyAR;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Matches whole arguments only and is case-sensitive, so "en" or "--menu" do not count.
    /// </summary>
    private static bool Has(string[] args, string word)
    {
        return Array.IndexOf(args, word) >= 0;
    }

    /// <summary>
    /// The null check covers the time before any object holding the message box manager has run
    /// Awake.
    /// </summary>
    private static bool BoxShowing()
    {
        return GUIMessageBoxManager.Instance != null && GUIMessageBoxManager.Instance.Showing;
    }

    private static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            EngineHost.Frame();
        }
    }

    /// <summary>
    /// Starts the scene change on SceneMgr's own coroutine runner and then waits up to 60 s; the
    /// result is whether the target opened and SceneLoading has gone.
    /// </summary>
    private static bool ChangeScene(string scene, bool throughLoading)
    {
        SceneMgr.Instance.StartCoroutine(SceneMgr.Instance.ChangeScene(scene, throughLoading));
        return Opened(scene);
    }

    private static bool Opened(string scene)
    {
        // SceneLoading must also be unloaded, because with throughLoading it is loaded additively
        // first; the target being loaded while SceneLoading is still up does not count as opened.
        bool opened = EngineHost.RunUntil(() => SceneManager.GetSceneByName(scene).isLoaded && !SceneManager.GetSceneByName("SceneLoading").isLoaded, 60);
        Console.WriteLine(opened ? "[host] " + scene + " opened" : "[host] " + scene + " did not open within 60 s");
        return opened;
    }

    public static int Main(string[] args)
    {
        // With --clean the data folder is deleted and made again, so the run starts with no saved
        // files; it is created before persistentDataPath points at it.
        string data = Path.GetFullPath("appdata");
        if (Has(args, "--clean") && Directory.Exists(data))
        {
            Directory.Delete(data, true);
        }
        Directory.CreateDirectory(data);
        Application.persistentDataPath = data;
        // The language has to be set before any scene loads, because LanguageManager.GetLanguage
        // reads Application.systemLanguage each time it is called; any non-Chinese language gives
        // "EN".
        if (Has(args, "EN"))
        {
            Application.systemLanguage = SystemLanguage.English;
        }
        // The builders must be registered before the first LoadSceneAsync, or the scene would open
        // without the objects its scripts look up.
        Scenes.RegisterAll();

        SceneManager.LoadSceneAsync("SceneLoading", LoadSceneMode.Single);
        // The wait also stops early when a message box appears, so the check after && tells a real
        // arrival at the menu from a box raised on the way; either way of failing returns exit
        // code 1.
        bool inMenu = EngineHost.RunUntil(() => GlobalManager.currentSceneName == "SceneMainMenu" || BoxShowing(), 60)
            && GlobalManager.currentSceneName == "SceneMainMenu";
        if (!inMenu)
        {
            Console.WriteLine(BoxShowing() ? "[host] message box: " + GUIMessageBoxManager.Instance.Message
                : "[host] the main menu did not open within 60 s");
            return 1;
        }
        Console.WriteLine("[host] SceneMainMenu opened");
        // The three steps run in this order: menu, then verify, which ends back on the main menu,
        // then game, which starts from there.
        if (Has(args, "menu"))
        {
            ShowMenu();
        }
        if (Has(args, "verify") && !Verify())
        {
            return 1;
        }
        if (Has(args, "game") && !Game())
        {
            return 1;
        }
        return 0;
    }

    private static void ShowMenu()
    {
        // These names are the ones Scenes.BuildMainMenu gives its objects; GameObject.Find returns
        // null for any that is missing.
        RectTransform bar = GameObject.Find("ModeSelectBar").transform as RectTransform;
        Image button = GameObject.Find("ExhibitionButton").GetComponent<Image>();
        Transform cloud = GameObject.Find("cloud").transform;
        for (int i = 1; i <= 200; i++)
        {
            EngineHost.Frame();
            // Prints every 11th frame; the time shown is i times the current deltaTime, e.g. i =
            // 11 with deltaTime 0.02 gives "0.22 s", so it only holds while deltaTime stays
            // constant.
            if (i % 11 == 0)
            {
                Console.WriteLine("[host] " + (i * Time.deltaTime).ToString("F2") + " s: bar x " + bar.anchoredPosition.x
                    + (ModeSelectBarAnimation.Instance.IsPopDown() ? " (hidden)" : "") + ", button frame " + button.sprite.name + ", cloud x " + cloud.position.x);
            }
        }
        // Brings the bar back up and gives it 20 frames to move before its position is read.
        ModeSelectBarAnimation.Instance.PopUp();
        Frames(20);
        Console.WriteLine("[host] after PopUp: bar x " + bar.anchoredPosition.x);
    }

    private static bool Verify()
    {
        if (!ChangeScene("SceneVerification", true))
        {
            return false;
        }
        // Waits up to 10 s for the location lookup to fill the city; the result is ignored, so
        // scanning goes on even when the lookup fails.
        EngineHost.RunUntil(() => BaiduIPLocation._instance.getCity != string.Empty, 10);
        foreach (string code in new[] { "ARGLOBE-20261214", "WIFI-20261214" })
        {
            Console.WriteLine("[host] scanned " + code);
            // Each code goes through connetServer as the scanner would send it; the host then
            // waits up to 30 s for the answering message box.
            SceneVerification.Instance.StartCoroutine(SceneVerification.Instance.connetServer(code));
            EngineHost.RunUntil(BoxShowing, 30);
            Console.WriteLine("[host] message box: " + GUIMessageBoxManager.Instance.Message);
            // Clicks the button by its label, which is the one GUIMessageBoxManager draws for its
            // first button; two frames follow so the box can close before the next code.
            EngineHost.ClickGUIButton("确定");
            Frames(2);
        }
        Console.WriteLine("[host] Android's back key");
        // The platform is switched to Android only while the back key is pressed and is switched
        // back afterwards, whatever the outcome.
        Application.platform = RuntimePlatform.Android;
        Input.PressKey(KeyCode.Escape);
        bool back = EngineHost.RunUntil(() => SceneManager.GetSceneByName("SceneMainMenu").isLoaded, 10);
        Application.platform = RuntimePlatform.LinuxPlayer;
        Console.WriteLine(back ? "[host] SceneMainMenu opened" : "[host] the back key did not lead to the main menu");
        return back;
    }

    private static bool Game()
    {
        // The planet bar's listener (not in this code) takes the planet list before the manager starts.
        SceneMgr.Instance.StartCoroutine(SceneMgr.Instance.ChangeScene("SceneGame", true));
        // The handler is added as soon as the solar-system manager exists, before waiting for the
        // scene to finish opening, so the planet list it sends can be caught.
        if (EngineHost.RunUntil(() => GameManagerSolarSystem.Instance != null, 60))
        {
            GameManagerSolarSystem.Instance.SendGameObject += list => Console.WriteLine("[host] the planet bar got: " + string.Join(", ", list.ConvertAll(go => go.name)));
        }
        if (!Opened("SceneGame"))
        {
            return false;
        }
        // Waits up to 10 s for the image targets; the lookup of "globe_globe_front" just after
        // throws if that key was never added.
        EngineHost.RunUntil(() => ARGlobeManager.Instance.IsAllTargetLoaded(), 10);
        Console.WriteLine("[host] image targets loaded: " + string.Join(", ", GlobalManager.ImageTargetsDic.Keys));
        Transform model = GlobalManager.ImageTargetsDic["globe_globe_front"].transform.Find("model");
        // Each line prints what ShowTarget or HideTarget returns and whether the target's "model"
        // child is then active, so the effect of each call can be seen.
        Console.WriteLine("[host] the camera finds globe_globe_front: " + ARBuilder.Instance.ShowTarget("globe_globe_front") + ", its model shown " + model.gameObject.activeInHierarchy);
        Console.WriteLine("[host] the camera loses globe_globe_front: " + ARBuilder.Instance.HideTarget("globe_globe_front") + ", its model shown " + model.gameObject.activeInHierarchy);

        GameManagerEarthMoon earthMoon = GameManagerEarthMoon.Instance;
        // The keys of both dictionaries come from the object names that Scenes.BuildGame creates
        // under the earth-moon mode object.
        Transform earth = earthMoon.SolarSystemDic["earth"], moon = earthMoon.EarthMoonSystemDic["moon"];
        Console.WriteLine("[host] earth-moon: " + string.Join(", ", earthMoon.SolarSystemDic.Keys) + " / " + string.Join(", ", earthMoon.EarthMoonSystemDic.Keys)
            + "; orbit line radii " + GameObject.Find("center_point1").GetComponent<TrollDrawLine>().radius + " and " + earth.Find("center_point2").GetComponent<TrollDrawLine>().radius);
        Frames(100);
        // Scenes places the moon 1 unit from the earth, so the distance printed after 100 frames
        // shows whether the moon keeps to its orbit.
        Console.WriteLine("[host] after 100 frames: earth at " + earth.position + ", the moon " + Vector3.Distance(earth.position, moon.position).ToString("F2") + " from it");
        // The popup path and every child path found below follow the hierarchy that
        // Scenes.BuildGame builds under guiRoot.
        Transform popUp = earthMoon.guiRoot.transform.Find("Canvas/PopUpPanel2");
        EngineHost.Click(earthMoon.earthMoonBtn.transform.Find("earth_btn").gameObject);
        Frames(2);
        AudioSource audio = popUp.Find("popUpAudioGo").GetComponent<AudioSource>();
        Console.WriteLine("[host] earth_btn clicked: popup open " + popUp.gameObject.activeSelf + ", text: " + popUp.Find("TextScrollView/Viewport/Content").GetComponent<Text>().text);
        Console.WriteLine("[host] playing " + audio.clip.name);
        // Waits up to 10 s until the popup's source has moved on to the earth's description clip,
        // which Scenes lists in the earth's audioPath.
        EngineHost.RunUntil(() => audio.clip.name == "earth_desc_audio", 10);
        Console.WriteLine("[host] then playing " + audio.clip.name + ", animation frame " + popUp.Find("animation2").GetComponent<Image>().sprite.name);
        GameObject sound = popUp.Find("TextScrollView/Button_Sound").gameObject;
        // The sound button is clicked twice, and isPlaying is printed after each click to show it
        // toggling.
        EngineHost.Click(sound);
        Console.WriteLine("[host] sound button: playing " + audio.isPlaying);
        EngineHost.Click(sound);
        Console.WriteLine("[host] sound button: playing " + audio.isPlaying);
        // Closes the popup through the manager instead of a click; 2 is the key Scenes gives the
        // earth's popup animation ("animation2").
        earthMoon.ShowPopUpWindow2(2, false);
        Console.WriteLine("[host] popup closed: open " + popUp.gameObject.activeSelf + ", earthRoot shown " + earthMoon.earthRoot.activeSelf);

        GameManagerSolarSystem solar = GameManagerSolarSystem.Instance;
        Console.WriteLine("[host] solar system: " + string.Join(", ", solar.SolarSystemDic.Keys) + "; round the earth: " + string.Join(", ", solar.EarthMoonSystemDic.Keys)
            + "; looking at " + solar.GetLookAtGo().name);
        // Takes three samples of every planet's position, 50 frames apart, labelled as seconds.
        for (int second = 0; second <= 2; second++)
        {
            foreach (Transform planet in solar.SolarSystemDic.Values)
            {
                Console.WriteLine("[host] t=" + second + " s " + planet.name + " at " + planet.position);
            }
            Frames(50);
        }
        // Passes the mars object as if it had been picked on the planet bar, then reads which
        // object the camera now looks at.
        solar.SelectedSolarSystemOnBar(solar.SolarSystemDic["mars"].gameObject);
        Console.WriteLine("[host] mars chosen on the bar: looking at " + solar.GetLookAtGo().name);
        return true;
    }
}
