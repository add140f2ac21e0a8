using UnityEngine;

/// <summary>
/// The scene's music source, reached through static calls.
/// </summary>
public class MusicManager : MonoBehaviour
{
    [Header("Music")]
    [SerializeField] private AudioClip menuTheme;

    private static MusicManager _instance;
    private AudioSource _audioSource;

    private void Awake()
    {
        _instance = this;
        _audioSource = GetComponent<AudioSource>();
        if (_audioSource == null)
        {
            _audioSource = gameObject.AddComponent<AudioSource>();
        }
    }

    public static void StopMusic()
    {
        if (_instance == null)
            return;

        _instance._audioSource.Stop();
        Debug.Log("[MusicManager] Музыка остановлена.");
    }

    public static void PlayMenuTheme()
    {
        if (_instance == null)
            return;

        _instance._audioSource.clip = _instance.menuTheme;
        _instance._audioSource.loop = true;
        _instance._audioSource.Play();
        Debug.Log("[MusicManager] Играет тема меню.");
    }
}
