/*
 * Scene changes run as a coroutine. The target name goes into GlobalManager.nextSceneName, then
 * either SceneLoading or the target itself is loaded additively, and the scene recorded as current
 * is unloaded. Through SceneLoading, currentSceneName is not changed here and is left to the
 * loading flow.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneMgr : UnityAllSceneSingleton<SceneMgr>
{
    /// <summary>
    /// 切换场景；throughLoading为true时先进入SceneLoading，由它检查资源后再打开目标场景
    /// </summary>
    public IEnumerator ChangeScene(string scene, bool throughLoading)
    {
        GlobalManager.nextSceneName = scene;
        // The old name is taken before currentSceneName is overwritten, so the right scene gets
        // unloaded.
        string lastScene = GlobalManager.currentSceneName;
        AsyncOperation op;
        if (throughLoading)
        {
            op = SceneManager.LoadSceneAsync("SceneLoading", LoadSceneMode.Additive);
        }
        else
        {
            op = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
            GlobalManager.currentSceneName = scene;
        }
        // The unload starts before the new load is awaited, so both run at the same time.
        UnloadLastScene(lastScene);
        yield return op;
    }

    public void UnloadLastScene(string name)
    {
        // An empty or unknown name finds no loaded scene, so nothing is unloaded.
        if (SceneManager.GetSceneByName(name).isLoaded)
        {
            SceneManager.UnloadSceneAsync(name);
        }
    }
}
