using System.Collections;
using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// Plays the victory video; QuestManager waits for PlayRoutine before it shows the win menu.
/// </summary>
public class VictoryVideoController : MonoBehaviour
{
    [Tooltip("VideoPlayer с видео победы (опционально)")]
    [SerializeField] private VideoPlayer videoPlayer;

    public IEnumerator PlayRoutine()
    {
        if (videoPlayer == null)
            yield break;

        bool finished = false;
        VideoPlayer.EventHandler onFinished = source => finished = true;
        videoPlayer.loopPointReached += onFinished;
        videoPlayer.gameObject.SetActive(true);
        videoPlayer.Play();
        Debug.Log("[VictoryVideoController] Видео победы запущено.");

        while (!finished)
            yield return null;

        videoPlayer.loopPointReached -= onFinished;
        videoPlayer.gameObject.SetActive(false);
    }
}
