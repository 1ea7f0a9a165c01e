/*
 * Image target that shows its descendant objects when tracking finds it and hides them when lost.
 * It does this by recursively toggling their active state while keeping its own GameObject active.
 * Load and unload handlers are subscribed but empty.
 */
using UnityEngine;

namespace EasyAR
{
    public class EasyImageTargetBehaviour : ImageTargetBehaviour {

        protected override void Awake()
        {
            // Base setup runs before these handlers are added to its events.
            base.Awake();
            TargetFound += OnTargetFound;
            TargetLost += OnTargetLost;
            TargetLoad += OnTargetLoad;
            TargetUnload += OnTargetUnload;
        }

        // Use this for initialization
        protected override void Start()
        {
            base.Start();
        }
					
		/// <summary>
		/// Depth-first: children are handled before their parent.
		/// </summary>
		public void HideObjects(Transform trans){
			for(int i=0;i<trans.childCount;++i){
				HideObjects(trans.GetChild(i));
			}
			
			// Only this component's own transform is skipped, so its object stays active and can
			// still receive found events.
			if(transform!=trans)
				trans.gameObject.SetActive(false);
		}
		public void ShowObjects(Transform trans){
			for(int i=0;i<trans.childCount;++i){
				ShowObjects(trans.GetChild(i));
			}
			
			if(transform!=trans)
				trans.gameObject.SetActive(true);
		}
		
        private void OnTargetFound(TargetAbstractBehaviour behaviour)
        {
			ShowObjects(transform);
			Debug.Log("Found: " + Target.Id);
        }

        private void OnTargetLost(TargetAbstractBehaviour behaviour)
        {
			HideObjects(transform);
            Debug.Log("Lost: " + Target.Id);
        }
		
		private void OnTargetLoad(ImageTargetBaseBehaviour behaviour, ImageTrackerBaseBehaviour tracker, bool status)
        {
			
        }
		
		private void OnTargetUnload(ImageTargetBaseBehaviour behaviour, ImageTrackerBaseBehaviour tracker, bool status)
        {
			
        }
    }
}
