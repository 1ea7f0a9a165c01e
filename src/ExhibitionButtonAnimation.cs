/*
 * Alternates the button image between two frames every 0.2 seconds. For language "CN" it loads a
 * sprite from Resources "ui/btn_animation/1" or "/2". Otherwise it sets the LanguageTexture
 * filePath to 1.png or 2.png under an EN_UI folder. Then it resizes to native size and advances
 * the frame index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ExhibitionButtonAnimation : MonoBehaviour
{
    private int exhibitionButtonFrame;
    private float time;

    private int[] frameList = new int[] { 1, 2 };

    // Use this for initialization
	void Start () {
        exhibitionButtonFrame = 0;
	}
	
	// Update is called once per frame
	void Update () {
        time += Time.deltaTime;

        if (time > 0.2f)
        {
            // Reset to zero instead of subtracting 0.2, so time past the threshold is dropped.
            time = 0;
            Image image = transform.GetComponent<Image>();

            if(image == null)
            {
                return;
            }

            if (!LanguageManager.Instance.GetLanguage().Equals("CN"))
            {
               LanguageTexture mLanguageTexture=GetComponent<LanguageTexture>();
               
                // exhibitionButtonFrame + 1 gives 1 or 2, matching the numbers in frameList.
                mLanguageTexture.filePath = "Assets/ARGlobe/BuildResources/EN_UI/btn_animation/" + (exhibitionButtonFrame + 1)+ ".png";
            }
            else
            {
                // Loads using the current sprite's type; "as Sprite" yields null if nothing is
                // found.
                image.sprite = Resources.Load("ui/btn_animation/" + frameList[exhibitionButtonFrame], image.sprite.GetType()) as Sprite;
            }
            image.SetNativeSize();
            exhibitionButtonFrame++;

            // Wraps the index: after frame index 1 it becomes 2, which resets to 0.
            if (exhibitionButtonFrame >= frameList.Length)
            {
                exhibitionButtonFrame = 0;
            }
        }
	}
}
