/*
 * On Start, resets the loading state and every static progress counter, then runs
 * ResourcesManager.CheckUpdateResource as a coroutine on the manager. The counters are static so
 * that other code, such as the unzip worker that increments finishUnCompressCount, can update
 * them. They outlive the scene, which is why each start resets them.
 */
using UnityEngine;

/// <summary>
/// 加载场景：检查资源更新、下载、解压，再进入下一个场景
/// </summary>
public class SceneLoading : MonoBehaviour
{
    public enum LoadingState
    {
        checkupdate,
        downloading,
        loadgame
    }

    public static LoadingState loadingstate = LoadingState.checkupdate;

    public static int totalDownloadCount = 0;
    public static int finishDownloadCount = 0;
    public static int totalUnCompressCount = 0;
    public static int finishUnCompressCount = 0;
    public static int totalLoadCount = 0;
    public static int finishLoadCount = 0;
    public static long totalDownloadSize = 0;
    public static long finishDownloadSize = 0;

    void Start()
    {
        loadingstate = LoadingState.checkupdate;
        totalDownloadCount = 0;
        finishDownloadCount = 0;
        totalUnCompressCount = 0;
        finishUnCompressCount = 0;
        totalLoadCount = 0;
        finishLoadCount = 0;
        totalDownloadSize = 0;
        finishDownloadSize = 0;

        ResourcesManager rm = ResourcesManager.Instance;
        // Because the coroutine runs on the manager, it is not stopped when this scene's object is
        // destroyed.
        rm.StartCoroutine(rm.CheckUpdateResource());
    }
}
