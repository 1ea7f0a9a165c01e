/*
 * Base of every app test, run one test at a time because the app keeps static state. The
 * constructor resets the engine and the app's static fields and creates a data folder for the
 * test. It copies stubs/server into a served folder for the test, serves it over HTTP on a free
 * loopback port and points AppConst.ServerRoot there. Serve records each request path and answers
 * with the matching file or 404. Run, Frames, StartApp and ChangeScene drive the engine frame by
 * frame, and Dispose closes the listener and deletes both folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the app afresh: a new world in the engine, the app's static state as at start, an
/// empty data folder and a copy of stubs/server served on loopback, with AppConst.ServerRoot pointed at it.
/// </summary>
public abstract class AppTest : IDisposable
{
    protected readonly string Data = Path.Combine(Path.GetTempPath(), "argl-data-" + Guid.NewGuid().ToString("N"));
    protected readonly string Served = Path.Combine(Path.GetTempPath(), "argl-server-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Path and query of each request the server got, in order; Serve adds to it off the test
    /// thread, so readers lock it.
    /// </summary>
    protected readonly List<string> Requests = new List<string>();
    private readonly HttpListener listener = new HttpListener();

    protected AppTest()
    {
        // Restart only sets paths and state; the data folder it points at is created next.
        Restart();
        Directory.CreateDirectory(Data);
        CopyFolder(Path.Combine(RepoRoot(), "stubs", "server"), Served);
        // Binding to port 0 makes the system pick a free port, which is read back and released so
        // the HttpListener can claim it.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Task.Run(Serve);
        AppConst.ServerRoot = "http://127.0.0.1:" + port + "/";
    }

    /// <summary>A new run of the app on the same device: the data folder stays.</summary>
    protected void Restart()
    {
        EngineHost.Reset();
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Application.systemLanguage = SystemLanguage.Chinese;
        Application.platform = RuntimePlatform.LinuxPlayer;
        Application.persistentDataPath = Data;
        // Static fields outlive a test, so each is set back to its start value; a target left in
        // ImageTargetsDic would carry over into the next test.
        GlobalManager.ImageTargetsDic.Clear();
        GlobalManager.VerifyFlag = GlobalManager.getUserActive = GlobalManager.UseLocalResult = false;
        GlobalManager.nextSceneName = "SceneMainMenu";
        GlobalManager.currentSceneName = string.Empty;
        GlobalManager.firstInMain = true;
        // Registers the builders that scene loading runs for each scene name.
        Scenes.RegisterAll();
    }

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            // GetContextAsync throws once the listener is stopped or closed, which ends the loop.
            try { ctx = await listener.GetContextAsync(); } catch { return; }
            lock (Requests) Requests.Add(ctx.Request.Url.PathAndQuery);
            // The unescaped URL path, without its leading slash, is resolved under the served
            // folder; e.g. /v1_0/mode1/earthmoon maps to Served/v1_0/mode1/earthmoon.
            string file = Path.Combine(Served, Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).TrimStart('/'));
            ctx.Response.StatusCode = File.Exists(file) ? 200 : 404;
            if (File.Exists(file))
            {
                byte[] body = File.ReadAllBytes(file);
                await ctx.Response.OutputStream.WriteAsync(body, 0, body.Length);
            }
            // Closing the response sends it; a 404 goes out with an empty body.
            ctx.Response.Close();
        }
    }

    /// <summary>Stops the server: every address then fails.</summary>
    protected void StopServer()
    {
        // Stop makes IsListening false, so Serve returns and later requests get no answer.
        listener.Stop();
    }

    public void Dispose()
    {
        listener.Close();
        EngineHost.Reset();
        Directory.Delete(Served, true);
        // An IOException while deleting the data folder is swallowed, so cleanup does not fail the
        // test.
        try { Directory.Delete(Data, true); } catch (IOException) { }
    }

    protected static string RepoRoot()
    {
        // Walks up from the test binaries until a folder holds ARGlobe.slnx; if none does,
        // GetDirectoryName ends in null and Path.Combine throws.
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "ARGlobe.slnx"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    protected static void CopyFolder(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            // Keeps each file's path relative to the source root, creating folders as needed and
            // overwriting files that exist.
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target, true);
        }
    }

    protected static void Run(Func<bool> condition, string what, float seconds = 20)
    {
        // On timeout the message carries the last twelve log lines at most; e.g. with 5 lines
        // logged, GetRange(0, 5) takes them all.
        Assert.True(EngineHost.RunUntil(condition, seconds), "timed out waiting for " + what + "; the log ends:\n"
            + string.Join("\n", EngineHost.Logs.GetRange(Math.Max(0, EngineHost.Logs.Count - 12), Math.Min(12, EngineHost.Logs.Count))));
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineHost.Frame();
    }

    protected static bool Loaded(string scene)
    {
        return SceneManager.GetSceneByName(scene).isLoaded;
    }

    /// <summary>The app's start, as example/ does it: SceneLoading first, until the main menu is open.</summary>
    protected void StartApp()
    {
        SceneManager.LoadSceneAsync("SceneLoading", LoadSceneMode.Single);
        // The start is done once GlobalManager.currentSceneName has become SceneMainMenu.
        Run(() => GlobalManager.currentSceneName == "SceneMainMenu", "the main menu");
    }

    /// <summary>SceneMgr.ChangeScene as the menu's buttons call it, until that scene is showing.</summary>
    protected void ChangeScene(string scene, bool throughLoading)
    {
        SceneMgr mgr = SceneMgr.Instance;
        // ChangeScene is a coroutine, so it runs only when started on the SceneMgr instance.
        mgr.StartCoroutine(mgr.ChangeScene(scene, throughLoading));
        // Also waiting for SceneLoading to unload keeps the test from going on while the loading
        // scene is still there.
        Run(() => Loaded(scene) && !Loaded("SceneLoading"), scene);
    }

    protected static bool Logged(string text)
    {
        // Matches any log line containing the text, under the list's lock.
        lock (EngineHost.Logs) return EngineHost.Logs.Exists(l => l.Contains(text));
    }

    protected static GUIMessageBoxManager Box()
    {
        GUIMessageBoxManager box = GUIMessageBoxManager.Instance;
        // Gives null when there is no manager or it shows no box, so callers can wait on Box() !=
        // null.
        return box != null && box.Showing ? box : null;
    }
}
