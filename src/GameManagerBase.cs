/*
 * Shared base for the scene managers: Start caches the earth camera object's Camera into a static
 * field, then calls the ChildStart hook that subclasses override for their own setup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class GameManagerBase : MonoBehaviour{
  
        public GameObject arRoot = null;
        public GameObject earthRoot = null;
        public GameObject dimension2 = null;
        public GameObject guiRoot = null;

        public static Camera earthCamera = null;
        public GameObject earthCameraGo;

        // Use this for initialization
        void Start() {
            earthCamera = earthCameraGo.GetComponent<Camera>();
            Debug.Log("Base earthCamera :" + earthCamera);
            // Runs after the camera is cached, so subclass setup can already read earthCamera.
            ChildStart();
        }

        // Update is called once per frame
        void Update() {
            
        }

        virtual protected void ChildStart() {

        }

}
