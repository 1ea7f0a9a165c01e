/*
 * Gives one lazily made T: the first Instance read adds T to a new GameObject named after T, which
 * survives scene loads.
 */
using UnityEngine;

/// <summary>
/// 全场景单例：第一次取用时创建一个以类型命名的GameObject，切换场景时不销毁
/// </summary>
public class UnityAllSceneSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject(typeof(T).Name);
                instance = go.AddComponent<T>();
                DontDestroyOnLoad(go);
            }
            return instance;
        }
    }
}
