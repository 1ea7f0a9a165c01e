// The host's part: the scenes are not written, so each builder makes the objects that the app's scripts
// look up in that scene, as the scene would hold them.
using System.Collections.Generic;
using EasyAR;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Each builder is called by name when its scene is loaded; the SceneLoading scene is only an
    /// object with the SceneLoading component, whose Start begins the update check.
    /// </summary>
    public static void RegisterAll()
    {
        EngineHost.RegisterScene("SceneLoading", () => new GameObject("SceneLoading", typeof(SceneLoading)));
        EngineHost.RegisterScene("SceneMainMenu", BuildMainMenu);
        EngineHost.RegisterScene("SceneVerification", () =>
        {
            new GameObject("SceneVerification", typeof(SceneVerification));
            // The location component is built with the verification scene, so Program.Verify has
            // an instance to poll for the city.
            new GameObject("BaiduIPLocation", typeof(BaiduIPLocation));
        });
        EngineHost.RegisterScene("SceneGame", BuildGame);
    }

    /// <summary>
    /// SetParent with false keeps local values, so localPosition is relative to the parent; the
    /// child is returned so calls can be nested.
    /// </summary>
    private static GameObject Child(GameObject parent, string name, Vector3 localPosition, params System.Type[] types)
    {
        GameObject go = new GameObject(name, types);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    private static void BuildMainMenu()
    {
        // A screen-space canvas sits at the screen's centre; the bar is placed in it.
        GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
        // Screen.width / 2 is integer division, so an odd width rounds down, e.g. 1281 gives 640.
        canvas.transform.position = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        Child(canvas, "ModeSelectBar", new Vector3(-200, 0, 0), typeof(RectTransform));
        new GameObject("ModeSelectBarAnimation", typeof(ModeSelectBarAnimation));
        GameObject button = new GameObject("ExhibitionButton", typeof(RectTransform), typeof(Image));
        // The button starts on the first frame of its animation, so the sprite name ShowMenu
        // prints begins from this frame.
        button.GetComponent<Image>().sprite = Resources.Load<Sprite>("ui/btn_animation/1");
        button.AddComponent<LanguageTexture>();
        button.AddComponent<ExhibitionButtonAnimation>();
        // The cloud starts at x = 0 and y = 3, so the x values ShowMenu prints show how far it has
        // scrolled.
        new GameObject("cloud", typeof(CloudScroll)).transform.position = new Vector3(0, 3, 0);
    }

    private static void BuildGame()
    {
        new GameObject("ARGlobeManager", typeof(ARGlobeManager));
        new GameObject("ARGlobeStart", typeof(ARGlobeStart));
        GameObject camera = new GameObject("EarthCamera", typeof(Camera));
        // The camera sits 10 units above and 10 units behind the origin, where both mode roots are
        // placed.
        camera.transform.position = new Vector3(0, 10, -10);
        GameObject earthRoot = new GameObject("earthRoot");
        GameObject guiRoot = new GameObject("guiRoot");
        GameObject canvas = Child(guiRoot, "Canvas", Vector3.zero);

        // Earth-moon mode: the sun with its light, the earth with the moon, and the two orbit lines.
        GameObject earthMoon = Child(earthRoot, AppConst.ModeName_EarthMoon, Vector3.zero);
        GameObject sphere = Child(earthMoon, "Sphere01", Vector3.zero);
        GameObject sun = Child(sphere, "sun", Vector3.zero);
        Child(sun, "sun_light", Vector3.zero);
        // The earth is 5 units from the sun and the moon 1 unit from the earth, which is the
        // starting distance Program.Game prints.
        GameObject earth = Child(sphere, "earth", new Vector3(5, 0, 0));
        Child(earth, "moon", new Vector3(1, 0, 0));
        // The orbit lines lie in the XY plane, in which the earth circles the sun.
        Child(earthMoon, "center_point1", Vector3.zero, typeof(TrollDrawLine)).transform.localRotation = Quaternion.Euler(90, 0, 0);
        Child(earthMoon, "center_point2", Vector3.zero, typeof(TrollDrawLine));

        GameObject popUp = Child(canvas, "PopUpPanel2", Vector3.zero);
        // Every path here contains "BuildResources/", so in English
        // LanguageManager.OperateEarthData turns it into the "BuildResources/EN_" form.
        string data = "Assets/ARGlobe/BuildResources/Data/";
        // Key 1 is the moon and key 2 the earth; key 2 gives animation2 with the sign audio
        // ".../Data/earth/earth_name.wav", one description ".../earth/earth_desc.txt" and one clip
        // ".../earth/earth_desc_audio.wav".
        foreach (KeyValuePair<int, string> a in new Dictionary<int, string> { { 1, "moon" }, { 2, "earth" } })
        {
            GameObject animation = Child(popUp, "animation" + a.Key, Vector3.zero, typeof(Image), typeof(EarthDataPath));
            animation.GetComponent<Image>().sprite = Resources.Load<Sprite>("ui/earthmoon_animation/" + a.Key + "/1");
            EarthDataPath path = animation.GetComponent<EarthDataPath>();
            path.signAudioPath = data + a.Value + "/" + a.Value + "_name.wav";
            path.descriptionPath.Add(data + a.Value + "/" + a.Value + "_desc.txt");
            path.audioPath.Add(data + a.Value + "/" + a.Value + "_desc_audio.wav");
            // The animations and the popup stay inactive until a button opens the popup.
            animation.SetActive(false);
        }
        GameObject scrollView = Child(popUp, "TextScrollView", Vector3.zero);
        GameObject sound = Child(scrollView, "Button_Sound", Vector3.zero, typeof(Button));
        Child(sound, "On", Vector3.zero, typeof(Image));
        // The names TextScrollView, Button_Sound, Viewport and Content are the paths Program.Game
        // looks up.
        Child(Child(scrollView, "Viewport", Vector3.zero), "Content", Vector3.zero, typeof(Text));
        Child(scrollView, "Scrollbar", Vector3.zero, typeof(Scrollbar));
        popUp.SetActive(false);

        GameObject earthMoonBtn = Child(canvas, "earthMoonBtn", Vector3.zero);
        Child(earthMoonBtn, "earth_btn", Vector3.zero);
        Child(earthMoonBtn, "moon_btn", Vector3.zero);

        GameManagerEarthMoon earthMoonManager = new GameObject("GameManagerEarthMoon", typeof(GameManagerEarthMoon)).GetComponent<GameManagerEarthMoon>();
        // These references are set here, as a saved scene would have them filled in, so the
        // manager has its roots and camera before any frame runs.
        earthMoonManager.earthRoot = earthRoot;
        earthMoonManager.guiRoot = guiRoot;
        earthMoonManager.earthMoonBtn = earthMoonBtn;
        earthMoonManager.earthCameraGo = camera;

        // Solar-system mode: the sun with its particle system, the planets (the earth with its moon),
        // and one center_point for each entry that InitSolarSystem makes.
        GameObject solarSystem = Child(earthRoot, AppConst.ModeName_SolarSystem, Vector3.zero);
        GameObject planets = Child(solarSystem, "Sphere01", Vector3.zero);
        Child(Child(planets, "sun", Vector3.zero), "sun_glow", Vector3.zero, typeof(ParticleSystem));
        string[] names = { "mercury", "venus", "earth", "mars" };
        for (int i = 0; i < names.Length; i++)
        {
            // Planets sit 2 units apart along x: mercury 2, venus 4, earth 6, mars 8.
            GameObject planet = Child(planets, names[i], new Vector3(2 * (i + 1), 0, 0));
            if (names[i] == "earth")
            {
                Child(planet, "moon", new Vector3(0.5f, 0, 0));
            }
        }
        // The loop runs from 1 to names.Length + 1, making center_point1 to center_point5, one
        // more than the four planets.
        for (int i = 1; i <= names.Length + 1; i++)
        {
            Child(solarSystem, "center_point" + i, Vector3.zero).transform.localRotation = Quaternion.Euler(90, 0, 0);
        }
        GameObject bar = Child(Child(canvas, "SolarSystemMenuPanel", Vector3.zero), "bar", Vector3.zero, typeof(SolarSystemMenuAnimation));
        // The planet bar starts inactive under SolarSystemMenuPanel.
        bar.SetActive(false);

        GameManagerSolarSystem solarManager = new GameObject("GameManagerSolarSystem", typeof(GameManagerSolarSystem)).GetComponent<GameManagerSolarSystem>();
        solarManager.earthRoot = earthRoot;
        solarManager.guiRoot = guiRoot;
        solarManager.earthCameraGo = camera;
    }
}
