/*
 * Tests the main menu's animations and the language handling. The exhibition button swaps its
 * image at a steady pace while the mouse is held. The mode bar slides away after idle time and
 * comes back on PopUp, and the cloud wraps around. Texts, data paths and language packs follow
 * Application.systemLanguage. FramesShown steps the engine itself and records each sprite change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuLanguageTests : AppTest
{
    private static Image Button()
    {
        return GameObject.Find("ExhibitionButton").GetComponent<Image>();
    }

    /// <summary>Runs frames and gives the frames the button showed, each time it was given a new image; checks they came 0.2 s apart.</summary>
    private static string FramesShown(Image image, int frames)
    {
        string shown = string.Empty;
        Sprite last = image.sprite;
        List<int> at = new List<int>();
        for (int i = 1; i <= frames; i++)
        {
            EngineHost.Frame();
            // Compares by reference, so only a newly assigned sprite counts as a change.
            if (image.sprite != last)
            {
                last = image.sprite;
                // Sprite names are joined; e.g. frames 1, then 2, then 1 give "121".
                shown += last.name;
                at.Add(i);
            }
        }
        // Consecutive changes must come 10 or 11 frames apart; with fewer than two changes nothing
        // is checked.
        for (int i = 1; i < at.Count; i++) Assert.InRange(at[i] - at[i - 1], 10, 11);
        return shown;
    }

    [Fact]
    public void TheMainMenuMovesTheBarTheButtonAndTheClouds()
    {
        StartApp();
        RectTransform bar = GameObject.Find("ModeSelectBar").transform as RectTransform;
        float shownX = bar.anchoredPosition.x;

        // While the button is held, the bar stays shown and no btn_animation log appears.
        Input.SetMouseButton(0, true);
        Assert.StartsWith("1212121", FramesShown(Button(), 200));
        Assert.Equal(shownX, bar.anchoredPosition.x);
        Assert.False(Logged("btn_animation"));

        Input.SetMouseButton(0, false);
        // After release the bar stays still for 145 frames; 25 frames later it has slid 350 to the
        // right, with y at 0.
        Frames(145);
        Assert.Equal(shownX, bar.anchoredPosition.x);
        Frames(25);
        Assert.True(ModeSelectBarAnimation.Instance.IsPopDown());
        Assert.Equal(shownX + 350, bar.anchoredPosition.x);
        Assert.Equal(0f, bar.anchoredPosition.y);

        ModeSelectBarAnimation.Instance.PopUp();
        Frames(5);
        // Five frames into PopUp the bar is part of the way back, and after ten more it is fully
        // back.
        Assert.InRange(bar.anchoredPosition.x, shownX + 1, shownX + 349);
        Frames(10);
        Assert.Equal(shownX, bar.anchoredPosition.x);
        Assert.False(ModeSelectBarAnimation.Instance.IsPopDown());

        Transform cloud = GameObject.Find("cloud").transform;
        float lastX = cloud.position.x;
        // Waits until the cloud's x grows, which marks its wrap; lastX then holds its last x
        // before the wrap.
        Run(() =>
        {
            bool wrapped = cloud.position.x > lastX;
            if (!wrapped) lastX = cloud.position.x;
            return wrapped;
        }, "the cloud to wrap");
        // The cloud's last x before the wrap lies between -11 and -10.95, and it reappears at
        // (11,3,0).
        Assert.InRange(lastX, -11f, -10.95f);
        Assert.Equal(new Vector3(11, 3, 0), cloud.position);
    }

    [Fact]
    public void InEnglishTheButtonShowsTheLanguagePackOnceTheGameHasFetchedIt()
    {
        Application.systemLanguage = SystemLanguage.English;
        StartApp();

        // Before the game has fetched en_ui the button has no frames to show, and the missing
        // first frame is logged.
        Assert.Equal(string.Empty, FramesShown(Button(), 30));
        Assert.True(Logged("en_ui/btn_animation/1 not found"));

        ChangeScene("SceneGame", true);
        // Going into the game fetches the English packs, so the menu animates the button once
        // back.
        ChangeScene("SceneMainMenu", true);

        Assert.StartsWith("1212", FramesShown(Button(), 60));
        Assert.True(Logged("Finished LoadFileFromAssetBundle assetName:2"));
    }

    [Fact]
    public void TextsAndPathsFollowTheLanguage()
    {
        LanguageManager lang = LanguageManager.Instance;
        Assert.Equal("这个二维码无效", lang.GetText("1011", "CN"));
        Assert.Equal("This QR code is invalid", lang.GetText("1011", "EN"));
        // An unknown key gives an empty string.
        Assert.Equal(string.Empty, lang.GetText("9999", "EN"));

        EarthDataPath path = new GameObject("earth", typeof(EarthDataPath)).GetComponent<EarthDataPath>();
        path.signAudioPath = "Assets/ARGlobe/BuildResources/Data/earth/earth_name.wav";
        path.descriptionPath.Add("Assets/ARGlobe/BuildResources/Data/earth/earth_desc.txt");
        lang.OperateEarthData(path);
        Assert.Equal("Assets/ARGlobe/BuildResources/Data/earth/earth_name.wav", path.signAudioPath);

        Application.systemLanguage = SystemLanguage.English;
        // Called twice, to check that the switch from Data to EN_Data is applied only once.
        lang.OperateEarthData(path);
        lang.OperateEarthData(path);
        Assert.Equal("Assets/ARGlobe/BuildResources/EN_Data/earth/earth_name.wav", path.signAudioPath);
        Assert.Equal("Assets/ARGlobe/BuildResources/EN_Data/earth/earth_desc.txt", path.descriptionPath[0]);
    }

    [Fact]
    public void LanguagePacksInTheSavedConfigCountOnlyForTheLanguageInUse()
    {
        StartApp();
        ResourcesManager res = ResourcesManager.Instance;
        Assert.DoesNotContain("arglobe/buildresources/en_ui", res.modeDic["mode0"]);

        Application.systemLanguage = SystemLanguage.English;
        // Steps the coroutine to its end directly, rereading the mode config now that the language
        // is English.
        IEnumerator local = res.GetModeConfig(false);
        while (local.MoveNext()) { }

        // The English packs follow each mode's own packages in its list.
        Assert.Equal(new[] { "mode0/earth", "arglobe/buildresources/en_ui" }, res.modeDic["mode0"]);
        Assert.Equal(new[] { "mode1/earthmoon", "arglobe/buildresources/data", "arglobe/buildresources/en_data" }, res.modeDic["mode1"]);
    }
}
