/*
 * Tests the earth-moon mode of the game scene. The orbit lines and the bodies keep their distances
 * while they move. The earth and moon buttons open a pop-up with bundled text, frame animation and
 * audio, and the sound button toggles playback. Closing the pop-up releases its audio and bundles.
 * OpenGame enters SceneGame through the main menu and caches the manager and the pop-up panel, and
 * the helpers look up objects under them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EarthMoonTests : AppTest
{
    private GameManagerEarthMoon manager;
    private Transform popUp;

    private void OpenGame()
    {
        StartApp();
        ChangeScene("SceneGame", true);
        Frames(2);
        manager = GameManagerEarthMoon.Instance;
        popUp = manager.guiRoot.transform.Find("Canvas/PopUpPanel2");
    }

    private Transform Mode(string path)
    {
        // Mode objects sit under earthRoot, in a child named by AppConst.ModeName_EarthMoon.
        return manager.earthRoot.transform.Find(AppConst.ModeName_EarthMoon + "/" + path);
    }

    private void Click(string button)
    {
        EngineHost.Click(manager.earthMoonBtn.transform.Find(button).gameObject);
    }

    private string Text()
    {
        return popUp.Find("TextScrollView/Viewport/Content").GetComponent<Text>().text;
    }

    private static string Bundled(string name)
    {
        // Reads the description straight from the bundle under arglobe/buildresources/data/<name>;
        // this is the text the pop-up must show.
        return ResourcesManager.Instance.LoadFileFromAssetBundle<TextAsset>("arglobe/buildresources/data/" + name + "/" + name + "_desc", name + "_desc").text;
    }

    [Fact]
    public void EarthMoonModeOrbitsAndTheEarthButtonOpensItsPopup()
    {
        OpenGame();

        Transform sun = manager.SolarSystemDic["sun"], earth = manager.SolarSystemDic["earth"], moon = manager.EarthMoonSystemDic["moon"];
        Assert.Same(earth, manager.EarthMoonSystemDic["earth"]);
        // The scene puts the sun at the origin, the earth at (5,0,0) and the moon 1 from the earth.
        TrollDrawLine sunLine = Mode("center_point1").GetComponent<TrollDrawLine>();
        TrollDrawLine moonLine = earth.Find("center_point2").GetComponent<TrollDrawLine>();
        // Each line's radius is the distance from its centre to the body that orbits it: 5 from
        // the sun to the earth, 1 from the earth to the moon.
        Assert.Equal(5f, sunLine.radius, 3);
        Assert.Equal(1f, moonLine.radius, 3);
        foreach (TrollDrawLine line in new[] { sunLine, moonLine })
        {
            LineRenderer lr = line.GetComponent<LineRenderer>();
            Assert.Equal(60, lr.positionCount);
            // The 18th of the 60 points, read as a vector, has the radius as its length, so the
            // points lie on a circle of that radius around their origin.
            Assert.Equal(line.radius, lr.GetPosition(17).magnitude, 3);
        }
        Vector3 earthAt = earth.position, moonDir = moon.position - earth.position;
        // After 100 frames both distances still hold, while the earth has moved more than 1 and
        // the moon's offset more than 0.3, so both bodies orbit and do not drift.
        Frames(100);
        Assert.Equal(1f, Vector3.Distance(moon.position, earth.position), 2);
        Assert.Equal(5f, Vector3.Distance(earth.position, sun.position), 2);
        Assert.True(Vector3.Distance(earth.position, earthAt) > 1f);
        Assert.True(Vector3.Distance(moon.position - earth.position, moonDir) > 0.3f);

        Click("earth_btn");
        Transform animation = popUp.Find("animation2");
        Assert.True(popUp.gameObject.activeSelf && animation.gameObject.activeSelf);
        // Opening the pop-up hides earthRoot; closing it below shows it again.
        Assert.False(manager.earthRoot.activeSelf);
        Assert.Equal(Bundled("earth"), Text());
        Frames(2);
        AudioSource audio = popUp.Find("popUpAudioGo").GetComponent<AudioSource>();
        Assert.True(audio.isPlaying && audio.clip.name == "earth_name");
        HashSet<string> frames = new HashSet<string>();
        // Collects each sprite name the animation shows while the name clip plays, until the
        // description clip starts; frames 1 to 4 must all appear.
        Run(() => { frames.Add(animation.GetComponent<Image>().sprite.name); return audio.clip.name == "earth_desc_audio"; }, "the description audio");
        Assert.True(audio.isPlaying && frames.IsSupersetOf(new[] { "1", "2", "3", "4" }));

        GameObject sound = popUp.Find("TextScrollView/Button_Sound").gameObject;
        Assert.True(sound.activeInHierarchy && sound.transform.Find("On").gameObject.activeSelf);
        // The first click stops the audio, and the second plays the description again.
        EngineHost.Click(sound);
        Assert.False(audio.isPlaying);
        EngineHost.Click(sound);
        Assert.True(audio.isPlaying && audio.clip.name == "earth_desc_audio");

        manager.ShowPopUpWindow2(2, false);
        Assert.False(popUp.gameObject.activeSelf || animation.gameObject.activeSelf);
        // Closing destroys the audio object, so Unity's null check on the cached AudioSource is
        // true, and the earth bundles are unloaded.
        Assert.True(audio == null && popUp.Find("popUpAudioGo") == null);
        Assert.DoesNotContain(AssetBundle.GetAllLoadedAssetBundles(), b => b.name.StartsWith("earth_"));
        Assert.True(manager.earthRoot.activeSelf);
    }

    [Fact]
    public void TheMoonButtonOpensAnimation1AndWithoutAudioTheSoundButtonStaysHidden()
    {
        OpenGame();
        // With the moon's first audio path cleared there is no audio, so the sound button must
        // stay hidden.
        popUp.Find("animation1").GetComponent<EarthDataPath>().audioPath[0] = string.Empty;

        Click("moon_btn");
        Frames(20);

        Assert.True(popUp.Find("animation1").gameObject.activeSelf);
        Assert.False(popUp.Find("animation2").gameObject.activeSelf);
        Assert.Equal(Bundled("moon"), Text());
        Assert.False(popUp.Find("TextScrollView/Button_Sound").gameObject.activeSelf);
    }

    [Fact]
    public void ResetEarthPosPutsTheEarthBackAndTheModelIsSetUpAgainOrSkippedWhenMissing()
    {
        OpenGame();
        Transform earth = manager.SolarSystemDic["earth"];
        Frames(50);

        manager.ResetEarthPos();
        // The earth moved during the 50 frames; ResetEarthPos puts it back at (5,0,0).
        Assert.Equal(0f, Vector3.Distance(new Vector3(5, 0, 0), earth.position), 3);

        // center_point2 has moved onto the earth by now.
        manager.InitSolarSystem();
        // InitSolarSystem runs with center_point2 already under the earth, and the orbit centre
        // must still be found after two frames.
        Frames(2);
        Assert.NotNull(earth.Find("center_point2"));

        // With Sphere01 gone, InitSolarSystem must skip setting up the model and leave the earth
        // in the dictionary as it was.
        Object.DestroyImmediate(Mode("Sphere01").gameObject);
        manager.InitSolarSystem();
        Assert.Same(earth, manager.SolarSystemDic["earth"]);
    }
}
