/*
 * Stores serialized paths rather than assets: a flag image, a name audio clip, a sound effect, and
 * lists of description and audio paths. Each path field has a static label string next to it.
 * selectGameObject returns the owning GameObject once Start has run.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class EarthDataPath : MonoBehaviour
{
    [HideInInspector]
    public static string flagLabelName = "国旗图片路径";
    [Header("国旗图片")]
    [SerializeField]
    public string flagPath;

    [HideInInspector]
    public static string signAudioLabelName = "名称音频路径";
    [Header("名称音频")]
    [SerializeField]
    public string signAudioPath;

    [HideInInspector]
    public static string soundAudioLabelName = "音效音频路径";
    [Header("音效")]
    [SerializeField]
    public string soundAudioPath;

	/// <summary>
	/// Stays null until Start assigns this component's own GameObject.
	/// </summary>
	private GameObject _selectGameObject;
	public GameObject selectGameObject
    {
		get{
			return _selectGameObject;
		}
	}

    [HideInInspector]
    [SerializeField]
    public int descriptionSize = 1;
	[HideInInspector]
	public static string descriptionLabelName = "文本文件路径(1详细 2概况 3国旗)";
	[Header("说明文本 (1详细 2概况 3国旗)")]
    [SerializeField]
    public List<string> descriptionPath = new List<string>();

    [HideInInspector]
    [SerializeField]
    public int audioSize = 1;
    [HideInInspector]
    public static string audioLabelName = "音频文件路径(与文本文件对应，如果没有就空着)";
    [Header("音频文件 (1名称 2详细 3效果)")]	
    [SerializeField]
    public List<string> audioPath = new List<string>();
		

	void Start(){
		_selectGameObject = this.gameObject;		
	}
}
