// The program's start, doing the host's part: it registers the scene builders, sets the data folder,
// opens SceneLoading as the first scene and runs frames until the main menu has opened (or a time limit
// passes). The engine's log goes to the console.
//   dotnet run --project example [-- [--clean] [--lang EN]]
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
        return inMenu ? 0 : 1;
    }
}
