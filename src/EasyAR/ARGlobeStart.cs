/*
 * Subscribes a FrameUpdate handler to every AR camera behaviour listed by ARBuilder in Awake; both
 * handlers have empty bodies.
 */
using UnityEngine;

namespace EasyAR
{
    public class ARGlobeStart : MonoBehaviour
    {

        void Awake()
        {
            // ARBuilder.Instance and its camera list must already exist when this Awake runs.
            foreach (var augmenterBehaviour in ARBuilder.Instance.ARCameraBehaviours){
                augmenterBehaviour.FrameUpdate += OnFrameUpdate;
            }
        }
        // Use this for initialization
        void Start()
        {
            
        }
		

        private void OnFrameUpdate(ARCameraBaseBehaviour augmenterBehaviour, Frame frame)
        {
        }

        private void OnPlaneTextureCreated(ARCameraBaseBehaviour augmenterBehaviour, Texture2D texture2d)
        {
		}
    }
}
