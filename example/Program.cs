// The program's start, doing the host's part: it registers the scene builders, sets the data folder,
// opens SceneLoading as the first scene and runs frames until the main menu has opened (or a time limit
// passes). The engine's log goes to the console.
// With "game" it then goes on to SceneGame through SceneLoading, as the main menu's buttons do.
//   dotnet run --project example [-- [--clean] [EN] [game]]
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        string data = Path.GetFullPath("appdata");
        if (Array.IndexOf(args, "--clean") >= 0 && Directory.Exists(data))
        {
            Directory.Delete(data, true);
        }
        Directory.CreateDirectory(data);
        Application.persistentDataPath = data;
        if (Array.IndexOf(args, "EN") > 0)
        {
            Application.systemLanguage = SystemLanguage.English;
        }
        Scenes.RegisterAll();

        SceneManager.LoadSceneAsync("SceneLoading", LoadSceneMode.Single);
        bool inMenu = EngineHost.RunUntil(() => GlobalManager.currentSceneName == "SceneMainMenu", 60);
        Console.WriteLine(inMenu ? "[host] SceneMainMenu opened" : "[host] the main menu did not open within 60 s");
        if (!inMenu || Array.IndexOf(args, "game") < 0)
        {
            return inMenu ? 0 : 1;
        }

        SceneMgr.Instance.StartCoroutine(SceneMgr.Instance.ChangeScene("SceneGame", true));
        bool inGame = EngineHost.RunUntil(() => GlobalManager.currentSceneName == "SceneGame", 60);
        Console.WriteLine(inGame ? "[host] SceneGame opened" : "[host] the game did not open within 60 s");
        return inGame ? 0 : 1;
    }
}
