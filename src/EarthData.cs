/*
 * Component holding a texture plus ordered lists of text and audio assets, whose slot order
 * follows the headers. selectGameObject returns the owning GameObject once Start has run and null
 * before that.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class EarthData : MonoBehaviour
{
    public Texture2D texture;
	private GameObject _selectGameObject;
	public GameObject selectGameObject
    {
		get{
			return _selectGameObject;
		}
	}

    [HideInInspector]
    [SerializeField]
    public int descriptionsSize = 1;
    [Header("说明文本 1详细 2概况 3国旗")]
    public List<TextAsset> descriptions = new List<TextAsset>();

    [HideInInspector]
    [SerializeField]
    public int audioSize = 1;
    [Header("音频文件 1名称 2详细 3效果")]
    public List<AudioClip> audios = new List<AudioClip>();
	

	void Start(){
		_selectGameObject = this.gameObject;
	}
}
