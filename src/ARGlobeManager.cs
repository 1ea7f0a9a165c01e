/*
 * Holds AR tracking paused until every image target in the scene has loaded, recording loaded
 * targets by name in the shared GlobalManager.ImageTargetsDic. Awake empties that dictionary and
 * subscribes to the camera and tracker events. It also binds each scene EasyImageTargetBehaviour
 * to every image tracker and stops those trackers. Each TargetLoad adds its target, and once the
 * count reaches the number of scene targets BeginAR restarts all trackers. Any TargetUnload
 * empties the dictionary again, while found, lost and text events are only logged.
 */
using UnityEngine;
using EasyAR;
using UnityEngine.UI;

public class ARGlobeManager : MonoBehaviour
{
    private static ARGlobeManager _Instance;
    /// <summary>
    /// Set in Awake, so this is null before any instance has awoken and refers to the most recent
    /// one afterwards.
    /// </summary>
    public static ARGlobeManager Instance
    {
        get { return _Instance; }
    }

    /// <summary>
    /// The length of this array is the total that IsAllTargetLoaded waits for.
    /// </summary>
    private EasyImageTargetBehaviour[] imageTargetBehaviour;


    void Awake()
    {
        _Instance = this;
        // Cleared first so only targets loaded from here on count toward IsAllTargetLoaded.
        GlobalManager.ImageTargetsDic.Clear();

        float startTime = Time.realtimeSinceStartup;

        // FindObjectsOfType returns only active objects, so inactive targets are neither bound nor
        // counted.
        imageTargetBehaviour = GameObject.FindObjectsOfType<EasyImageTargetBehaviour>();

        foreach (var augmenterBehaviour in ARBuilder.Instance.ARCameraBehaviours)
        {
            augmenterBehaviour.TargetFound += OnTargetFound;
            augmenterBehaviour.TargetLost += OnTargetLost;
            augmenterBehaviour.TextMessage += OnTextMessage;
            augmenterBehaviour.PlaneTextureCreated += OnPlaneTextureCreated;
        }

        Debug.Log(" ARBuilder.Instance.TrackerBehaviours.count=" + ARBuilder.Instance.ImageTrackerBehaviours.Count);

        foreach (var trackerBehaviour in ARBuilder.Instance.ImageTrackerBehaviours)
        {
            // Tracking stays off until all targets have loaded; BeginAR starts it again.
            trackerBehaviour.StopTrack();
            foreach (var behaviour in imageTargetBehaviour)
            {
                behaviour.Bind(trackerBehaviour);
            }
            trackerBehaviour.TargetLoad += OnTargetLoad;
            trackerBehaviour.TargetUnload += OnTargetUnload;
        }

        float elapsedTime = Time.realtimeSinceStartup - startTime;

        Debug.Log(" ARGlobeStart  Awake  " + elapsedTime + " seconds");
    }




    // Use this for initialization
    void Start()
    {


    }

    public bool IsAllTargetLoaded()
    {
        // Compares distinct names with scene targets: with two targets, it turns true once two
        // different names are collected. Two targets sharing a name count once.
        if (GlobalManager.ImageTargetsDic.Count >= imageTargetBehaviour.Length)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called again on every later load that still meets the count, so trackers may be started more
    /// than once.
    /// </summary>
    public void BeginAR()
    {
        foreach (var trackerBehaviour in ARBuilder.Instance.ImageTrackerBehaviours)
        {
            trackerBehaviour.StartTrack();
        }
    }

    private void OnFrameUpdate(ImageTrackerBaseBehaviour augmenterBehaviour, Frame frame)
    {

    }

    private void OnPlaneTextureCreated(ARCameraBaseBehaviour augmenterBehaviour, Texture2D texture2d)
    {

    }

    private void OnTargetFound(ARCameraBaseBehaviour augmenterBehaviour, TargetAbstractBehaviour targetBehaviour, Target target)
    {
        Debug.Log("<Global Handler> Found: " + target.Id);
    }

    private void OnTargetLost(ARCameraBaseBehaviour augmenterBehaviour, TargetAbstractBehaviour targetBehaviour, Target target)
    {
        Debug.Log("<Global Handler> Lost: " + target.Id);
    }

    private void OnTargetLoad(ImageTrackerBaseBehaviour trackerBehaviour, ImageTargetBaseBehaviour targetBehaviour, Target target, bool status)
    {
        CollectImageTarget(target.Name, targetBehaviour.gameObject);
        // Checked after collecting, so the load that completes the set is the one that starts
        // tracking.
        if (IsAllTargetLoaded()) BeginAR();
        Debug.Log("<Global Handler> Load target (" + status + "): " + target.Id + " (" + target.Name + ")  -> " + trackerBehaviour + ",  gameObject=" + targetBehaviour.gameObject);
    }

    private void OnTargetUnload(ImageTrackerBaseBehaviour trackerBehaviour, ImageTargetBaseBehaviour targetBehaviour, Target target, bool status)
    {
        // A single unload clears every entry, so the count starts again from zero.
        ClearImageTargetsDic();
        Debug.Log("<Global Handler> Unload target (" + status + "): " + target.Id + " (" + target.Name + ")  -> " + trackerBehaviour);
    }

    private void OnTextMessage(EasyAR.ARCameraBaseBehaviour augmenterBehaviour, string text)
    {
        Debug.Log("got text: " + text);
    }


    public void CollectImageTarget(string target_name, GameObject target)
    {
        // On a duplicate name the first GameObject stored is kept.
        if (!GlobalManager.ImageTargetsDic.ContainsKey(target_name))
        {
            GlobalManager.ImageTargetsDic.Add(target_name, target);
        }
    }

    public void ClearImageTargetsDic()
    {
        GlobalManager.ImageTargetsDic.Clear();
    }

}
