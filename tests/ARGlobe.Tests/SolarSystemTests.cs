/*
 * Tests the solar-system mode of the game. OpenGame must run first in each test: it opens
 * SceneGame through SceneMgr, then fills the shared fields manager, sent, mode and bar. The tests
 * then check the planet dictionaries, the orbit-line radii, the menu bar and the motion after a
 * set number of frames. Angle and Turn turn positions and facings into signed degrees in the XY
 * plane, so two frames can be compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SolarSystemTests : AppTest
{
    private GameManagerSolarSystem manager;
    private List<GameObject> sent;
    private Transform mode, bar;

    /// <summary>The game opened as the menu's buttons open it, with a listener on the planet list before the manager starts.</summary>
    private void OpenGame()
    {
        StartApp();
        SceneMgr.Instance.StartCoroutine(SceneMgr.Instance.ChangeScene("SceneGame", true));
        Run(() => GameManagerSolarSystem.Instance != null, "the solar-system manager");
        manager = GameManagerSolarSystem.Instance;
        // The handler is added as soon as the instance exists and before SceneGame is waited for,
        // so a list sent while the scene finishes loading is still caught in sent.
        manager.SendGameObject += list => sent = list;
        Run(() => Loaded("SceneGame") && !Loaded("SceneLoading"), "SceneGame");
        mode = GameObject.Find("earthRoot").transform.Find(AppConst.ModeName_SolarSystem);
        bar = GameObject.Find("guiRoot").transform.Find("Canvas/SolarSystemMenuPanel/bar");
    }

    /// <summary>The angle of a direction in the XY plane (the planets circle the sun's forward axis, z).</summary>
    private static float Angle(Vector3 v)
    {
        // Atan2 gives radians in (-π, π], and this converts them to degrees.
        return (float)(Math.Atan2(v.y, v.x) * 180 / Math.PI);
    }

    private static float Turn(float from, float to)
    {
        // Wraps to - from into (-180, 180]. For example, from 170 to -170 gives -340 % 360 = -340,
        // which is at or below -180, so 20 is returned.
        float d = (to - from) % 360;
        return d > 180 ? d - 360 : d <= -180 ? d + 360 : d;
    }

    [Fact]
    public void PlanetsAreSetUpWithOrbitLinesAndTheBarAndOrbitEveryFrame()
    {
        OpenGame();

        Assert.Equal(new[] { "sun", "mercury", "venus", "earth", "mars" }, manager.SolarSystemDic.Keys);
        Assert.Equal(new[] { "moon" }, manager.EarthMoonSystemDic.Keys);
        Assert.Equal(manager.SolarSystemDic.Values.Select(t => t.gameObject), sent);
        float[] radii = Enumerable.Range(1, 5).Select(i => mode.Find("center_point" + i).GetComponent<TrollDrawLine>().radius).ToArray();
        // Rounding to three places lets float noise in the computed radii still match 0, 2, 4, 6
        // and 8.
        Assert.Equal(new[] { 0f, 2f, 4f, 6f, 8f }, radii.Select(r => MathF.Round(r, 3)));
        Assert.True(manager.isLookingAtSun());
        Assert.True(bar.gameObject.activeSelf);
        Frames(1);
        Assert.True(bar.position.y < -0.5f);

        List<Transform> planets = manager.SolarSystemDic.Values.Skip(1).ToList();
        Transform earth = manager.SolarSystemDic["earth"], moon = manager.EarthMoonSystemDic["moon"];
        float[] orbit = planets.Select(p => Angle(p.position)).ToArray();
        float[] facing = planets.Select(p => Angle(p.rotation * Vector3.right)).ToArray();
        float moonAt = Angle(moon.position - earth.position);
        Frames(50);

        // One second: the n-th entry orbits at 50 - 5n degrees a second, clockwise about z, and each spins 100
        // degrees a second on top of that, venus the other way.
        for (int n = 0; n < planets.Count; n++)
        {
            float orbited = Turn(orbit[n], Angle(planets[n].position));
            Assert.Equal(-(45 - 5 * n), orbited, 1);
            Assert.Equal(planets[n].name == "venus" ? 100 : -100, Turn(facing[n], Angle(planets[n].rotation * Vector3.right)) - orbited, 1);
        }
        // The moon stays 0.5 from the earth: carried round by the earth's orbit and spin (-135) and circling it at -100.
        Assert.Equal(0.5f, Vector3.Distance(moon.position, earth.position), 3);
        // -135 plus -100 gives -235, and Turn(0, -235) wraps it to 125. The moon's measured turn
        // is wrapped the same way, so the two agree.
        Assert.Equal(Turn(0, -235), Turn(moonAt, Angle(moon.position - earth.position)), 1);
        Assert.Equal(0f, bar.position.y, 2);
    }

    [Fact]
    public void TheBarSelectsByNameFreeModeNeedsTheSunAndTheBarPopsDown()
    {
        OpenGame();
        manager.Freedom_Mode = true;
        Frames(1);
        Assert.True(manager.Freedom_Mode);

        manager.SelectedSolarSystemOnBar(new GameObject("venus"));
        Assert.Same(manager.SolarSystemDic["venus"].gameObject, manager.GetLookAtGo());
        Frames(1);
        // Once a planet other than the sun is selected, the next frame clears free mode.
        Assert.False(manager.Freedom_Mode);

        manager.ShowSolarSystemMenu(false);
        Assert.True(Logged("SolarSystemMenuAnimation PopDown ()"));
        Frames(1);
        Assert.False(bar.gameObject.activeSelf);
        Assert.Equal(-1f, bar.position.y, 3);
    }

    [Fact]
    public void WithoutTheModelNothingIsSetUpAndNothingMoves()
    {
        OpenGame();
        // Renaming the model makes the Find under earthRoot miss it, so the second setup has
        // nothing to work on.
        mode.name = "gone";
        Vector3 mars = manager.SolarSystemDic["mars"].position;

        manager.InitSolarSystem();
        manager.InitSolarSystemBar();
        Frames(5);

        Assert.True(Logged(AppConst.ModeName_SolarSystem + "/Sphere01 not found!"));
        Assert.False(Logged("NullReferenceException"));
        // The five entries from the first setup are kept, and mars does not move during the five
        // frames.
        Assert.Equal(5, manager.SolarSystemDic.Count);
        Assert.Equal(mars, manager.SolarSystemDic["mars"].position);
    }
}
