/*
 * Assigning filePath loads a sprite from an asset bundle, with names derived from the path, and
 * puts it on the same object's Image; the getter returns the path as it was assigned.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 从AssetBundle加载当前语言的图片，设置到同一物体的Image上
/// </summary>
public class LanguageTexture : MonoBehaviour
{
    private string _filePath;

    public string filePath
    {
        get
        {
            return _filePath;
        }
        set
        {
            _filePath = value;
            // E.g. "Assets/ui/Title.png" becomes "ui/title" and the asset name "title"; everything
            // from the first dot on is dropped, and the path is lowercased.
            string bundlePath = value.Replace("Assets/", string.Empty).Split(new char[] { '.' })[0].ToLowerInvariant();
            string assetName = bundlePath.Substring(bundlePath.LastIndexOf("/") + 1);
            Sprite sprite = ResourcesManager.Instance.LoadFileFromAssetBundle<Sprite>(bundlePath, assetName);
            // If no sprite loads, the Image keeps the sprite it already has.
            if (sprite != null)
            {
                GetComponent<Image>().sprite = sprite;
            }
        }
    }
}
