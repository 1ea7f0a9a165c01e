/*
 * Tests how image-tracking targets tie into GlobalManager.ImageTargetsDic once SceneGame has
 * loaded through SceneLoading. A found target shows its model child and a lost one hides it.
 * Destroying one target empties the dictionary, so every target must load again.
 */
using System.Linq;
using EasyAR;
using UnityEngine;
using Xunit;

public class ARTrackingTests : AppTest
{
    private EasyImageTargetBehaviour[] LoadGame()
    {
        StartApp();
        ChangeScene("SceneGame", true);
        // Waits for IsAllTargetLoaded, so the target objects exist and are registered before they
        // are collected.
        Run(() => ARGlobeManager.Instance.IsAllTargetLoaded(), "the targets to load");
        return Object.FindObjectsOfType<EasyImageTargetBehaviour>();
    }

    [Fact]
    public void FoundTargetsShowTheirModelAndLostOnesHideIt()
    {
        EasyImageTargetBehaviour[] targets = LoadGame();

        Assert.Equal(3, GlobalManager.ImageTargetsDic.Count);
        Assert.All(targets, t => Assert.Same(t.gameObject, GlobalManager.ImageTargetsDic[t.Name]));
        GameObject model = GlobalManager.ImageTargetsDic["globe_globe_front"].transform.Find("model").gameObject;

        // Hiding deactivates only the model child; the target object itself stays active, as the
        // next asserts check.
        Assert.True(ARBuilder.Instance.HideTarget("globe_globe_front"));
        Assert.False(model.activeInHierarchy);
        Assert.True(model.transform.parent.gameObject.activeSelf);
        Assert.True(ARBuilder.Instance.ShowTarget("globe_globe_front"));
        Assert.True(model.activeInHierarchy);
        Assert.True(Logged("Found: ") && Logged("Lost: "));
    }

    [Fact]
    public void AnUnloadedTargetClearsTheCollectionAndAllMustLoadAgain()
    {
        EasyImageTargetBehaviour[] targets = LoadGame();

        Object.Destroy(targets.First(t => t.Name == "solar_solar_card").gameObject);
        Assert.Empty(GlobalManager.ImageTargetsDic);

        EasyImageTargetBehaviour front = targets.First(t => t.Name == "globe_globe_front");
        // Binding the front target to the first tracker again registers it anew. That gives one
        // entry of three, so the load check stays false.
        front.Bind(ARBuilder.Instance.ImageTrackerBehaviours[0]);
        Run(() => GlobalManager.ImageTargetsDic.Count == 1, "the target to load again");
        Assert.False(ARGlobeManager.Instance.IsAllTargetLoaded());
    }
}
