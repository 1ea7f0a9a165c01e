/*
 * Plays a queue of clips one after another on the object's AudioSource, which is fetched or added
 * on first use. Clips arrive directly or through an async asset-bundle load. Update starts the
 * next clip whenever the source is idle, so a stopped or finished clip is followed by the next
 * queued one on the next frame.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 弹窗音频：按队列顺序依次播放
/// </summary>
public class PopUpWindowAudio : MonoBehaviour
{
    private AudioSource audioSource;
    private List<AudioClip> audioList = new List<AudioClip>();

    private AudioSource Source
    {
        get
        {
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
                if (audioSource == null)
                {
                    audioSource = gameObject.AddComponent<AudioSource>();
                }
            }
            return audioSource;
        }
    }

    void Update()
    {
        // Because this is polled every frame, StopAudioClip only stops the current clip; a
        // non-empty queue starts again on the next Update.
        if (!Source.isPlaying && audioList.Count > 0)
        {
            PlayNext();
        }
    }

    public void AddAsyncAudioList(string bundlePath, string assetName)
    {
        // The callback queues only objects that are AudioClips; a failed load adds nothing.
        StartCoroutine(ResourcesManager.Instance.LoadFileFromAssetBundleAsync<AudioClip>(bundlePath, assetName, delegate (Object obj)
        {
            AudioClip clip = obj as AudioClip;
            if (clip != null)
            {
                PlayAsyncAudio(clip);
            }
        }));
    }

    public void PreferAudio(AudioClip clip)
    {
        // Moves the clip to the front, adding it if absent; playback does not start here.
        audioList.Remove(clip);
        audioList.Insert(0, clip);
    }

    public void PlayAsyncAudio(AudioClip clip)
    {
        // A clip that is already waiting is not added twice; the clip now playing has left the
        // list, so it can be queued again.
        if (!audioList.Contains(clip))
        {
            audioList.Add(clip);
        }
        if (!Source.isPlaying)
        {
            PlayNext();
        }
    }

    public bool IsPlaying()
    {
        return Source.isPlaying;
    }

    public void StopAudioClip()
    {
        Source.Stop();
    }

    /// <summary>
    /// Empties the queue but leaves the current clip playing.
    /// </summary>
    public void Clear()
    {
        audioList.Clear();
    }

    private void PlayNext()
    {
        // Requires a non-empty list; both callers check this first.
        Source.clip = audioList[0];
        audioList.RemoveAt(0);
        Source.Play();
    }
}
