// Stand-in for the EasyAR SDK (EasyAR 2.x Unity plugin): one AR device with one camera and one image tracker,
// listed by ARBuilder.Instance (a GameObject "EasyAR_Device", DontDestroyOnLoad, made on first use and made again
// after it was destroyed, e.g. by EngineHost.Reset()). ImageTargetBaseBehaviour.Bind(tracker) loads the target's
// image file (Path; Storage Absolute = as is, Assets = under streamingAssetsPath, App = under persistentDataPath)
// on a later frame, like the real SDK: TargetLoad fires on the target and then on the tracker, status = the file
// could be read; the target gets a Target with Name = its Name and a new unique Id. A re-Bind loads it again.
// A bound target that is destroyed is unloaded: TargetUnload fires on the target and then on the tracker.
// The camera fires FrameUpdate every frame; TextMessage and PlaneTextureCreated never fire here.
// Host calls (not in the real SDK), standing in for the camera seeing / losing a printed marker:
//   bool ARBuilder.Instance.ShowTarget(string name) — the loaded target with that Name, bound to a tracker that
//     tracks (StartTrack), is found: TargetFound fires on the camera and on the target. Returns whether it fired.
//   bool ARBuilder.Instance.HideTarget(string name) — the loaded target with that Name is lost: TargetLost fires
//     on the camera and on the target. Returns whether it fired.
//   Both find targets in the trackers' lists of bound targets, so inactive targets are reached too;
//   targets whose GameObject was destroyed are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

#pragma warning disable CS0067 // TextMessage and PlaneTextureCreated are never raised here

namespace EasyAR
{
    public enum StorageType { App, Assets, Absolute }

    public class Target
    {
        public int Id { get; internal set; }
        public string Name { get; internal set; }
    }

    public class Frame
    {
    }

    public class ARBuilder
    {
        private static ARBuilder instance;
        private GameObject device;
        public List<ARCameraBaseBehaviour> ARCameraBehaviours = new List<ARCameraBaseBehaviour>();
        public List<ImageTrackerBaseBehaviour> ImageTrackerBehaviours = new List<ImageTrackerBaseBehaviour>();

        public static ARBuilder Instance
        {
            get
            {
                if (instance == null || instance.device == null)
                {
                    instance = new ARBuilder();
                    instance.device = new GameObject("EasyAR_Device");
                    UnityEngine.Object.DontDestroyOnLoad(instance.device);
                    instance.ARCameraBehaviours.Add(instance.device.AddComponent<ARCameraBaseBehaviour>());
                    instance.ImageTrackerBehaviours.Add(instance.device.AddComponent<ImageTrackerBaseBehaviour>());
                }
                return instance;
            }
        }

        public bool ShowTarget(string name)
        {
            ImageTargetBaseBehaviour target = FindLoaded(name, true);
            if (target == null) return false;
            ARCameraBehaviours[0].OnFound(target);
            target.OnFound();
            return true;
        }

        public bool HideTarget(string name)
        {
            ImageTargetBaseBehaviour target = FindLoaded(name, false);
            if (target == null) return false;
            ARCameraBehaviours[0].OnLost(target);
            target.OnLost();
            return true;
        }

        private ImageTargetBaseBehaviour FindLoaded(string name, bool tracking)
        {
            foreach (ImageTrackerBaseBehaviour tracker in ImageTrackerBehaviours)
            {
                if (tracking && !tracker.Tracking) continue;
                foreach (ImageTargetBaseBehaviour target in tracker.Targets)
                {
                    if (target != null && target.Loaded && target.Target.Name == name) return target;
                }
            }
            return null;
        }
    }

    public class ARCameraBaseBehaviour : MonoBehaviour
    {
        public bool RenderReality = true;
        public event Action<ARCameraBaseBehaviour, TargetAbstractBehaviour, Target> TargetFound;
        public event Action<ARCameraBaseBehaviour, TargetAbstractBehaviour, Target> TargetLost;
        public event Action<ARCameraBaseBehaviour, string> TextMessage;
        public event Action<ARCameraBaseBehaviour, Texture2D> PlaneTextureCreated;
        public event Action<ARCameraBaseBehaviour, Frame> FrameUpdate;

        private void Update()
        {
            if (FrameUpdate != null) FrameUpdate(this, new Frame());
        }

        internal void OnFound(TargetAbstractBehaviour target)
        {
            if (TargetFound != null) TargetFound(this, target, target.Target);
        }

        internal void OnLost(TargetAbstractBehaviour target)
        {
            if (TargetLost != null) TargetLost(this, target, target.Target);
        }
    }

    public class ImageTrackerBaseBehaviour : MonoBehaviour
    {
        private static int nextId = 1;
        internal bool Tracking;
        internal List<ImageTargetBaseBehaviour> Targets = new List<ImageTargetBaseBehaviour>();
        public event Action<ImageTrackerBaseBehaviour, ImageTargetBaseBehaviour, Target, bool> TargetLoad;
        public event Action<ImageTrackerBaseBehaviour, ImageTargetBaseBehaviour, Target, bool> TargetUnload;

        public void StartTrack()
        {
            Tracking = true;
        }

        public void StopTrack()
        {
            Tracking = false;
        }

        internal void Load(ImageTargetBaseBehaviour target)
        {
            if (!Targets.Contains(target)) Targets.Add(target);
            StartCoroutine(LoadTarget(target));
        }

        internal void Unload(ImageTargetBaseBehaviour target)
        {
            Targets.Remove(target);
            target.OnUnload(this);
            if (TargetUnload != null) TargetUnload(this, target, target.Target, true);
        }

        private IEnumerator LoadTarget(ImageTargetBaseBehaviour target)
        {
            yield return null;
            if (target == null) yield break;
            string file = target.Storage == StorageType.Absolute ? target.Path
                : System.IO.Path.Combine(target.Storage == StorageType.Assets ? Application.streamingAssetsPath : Application.persistentDataPath, target.Path);
            bool status;
            try
            {
                File.ReadAllBytes(file);
                status = true;
            }
            catch (Exception)
            {
                status = false;
            }
            target.Target = new Target { Id = nextId++, Name = target.Name };
            target.Loaded = status;
            target.OnLoad(this, status);
            if (TargetLoad != null) TargetLoad(this, target, target.Target, status);
        }
    }

    public class TargetAbstractBehaviour : MonoBehaviour
    {
        public Target Target { get; internal set; }
        public event Action<TargetAbstractBehaviour> TargetFound;
        public event Action<TargetAbstractBehaviour> TargetLost;

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
        }

        internal void OnFound()
        {
            if (TargetFound != null) TargetFound(this);
        }

        internal void OnLost()
        {
            if (TargetLost != null) TargetLost(this);
        }
    }

    public class ImageTargetBaseBehaviour : TargetAbstractBehaviour
    {
        public string Name;
        public string Path;
        public StorageType Storage;
        internal bool Loaded;
        private ImageTrackerBaseBehaviour tracker;
        public event Action<ImageTargetBaseBehaviour, ImageTrackerBaseBehaviour, bool> TargetLoad;
        public event Action<ImageTargetBaseBehaviour, ImageTrackerBaseBehaviour, bool> TargetUnload;

        public bool Bind(ImageTrackerBaseBehaviour tracker)
        {
            if (this.tracker != null && this.tracker != tracker) this.tracker.Targets.Remove(this);
            this.tracker = tracker;
            tracker.Load(this);
            return true;
        }

        internal void OnLoad(ImageTrackerBaseBehaviour tracker, bool status)
        {
            if (TargetLoad != null) TargetLoad(this, tracker, status);
        }

        internal void OnUnload(ImageTrackerBaseBehaviour tracker)
        {
            if (TargetUnload != null) TargetUnload(this, tracker, true);
        }

        private void OnDestroy()
        {
            if (tracker != null && Target != null) tracker.Unload(this);
        }
    }

    public class ImageTargetBehaviour : ImageTargetBaseBehaviour
    {
    }
}
