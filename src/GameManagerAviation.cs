using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
/// <summary>
/// Holds empty Start and Update hooks only, so it adds no behaviour to the scene yet.
/// </summary>
public class GameManagerAviation : MonoBehaviour{
  
        // Use this for initialization
        void Start() {

        }

        // Update is called once per frame
        void Update() {

        }
    
}
