/*
 * Holds a model name string set in the inspector; the methods have empty bodies.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class ModeData : MonoBehaviour
{
    [Header("模型名称")]
    public string modeName;   //模型名称
	
	void Start(){
    }
	
	private void CheckLocalResource()
    {
    }
	
	void Update(){
		
	}
}
