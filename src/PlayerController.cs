using UnityEngine;

/// <summary>
/// The player's animation, interaction sound and victory freeze, on the object with its collider.
/// </summary>
public class PlayerController : MonoBehaviour
{
    private Animator _animator;
    private AudioSource _audioSource;
    private Rigidbody _rigidbody;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _audioSource = GetComponent<AudioSource>();
        _rigidbody = GetComponent<Rigidbody>();
    }

    public void PlayAnimationTrigger(string trigger)
    {
        if (_animator != null)
            _animator.SetTrigger(trigger);
    }

    public void PlayInteractionSound(AudioClip clip, float volume)
    {
        if (clip == null || _audioSource == null)
            return;

        _audioSource.clip = clip;
        _audioSource.volume = volume;
        _audioSource.Play();
    }

    public void StopInteractionSound(AudioClip clip)
    {
        // Only the given clip is stopped, so another sound on the source keeps playing.
        if (_audioSource != null && _audioSource.clip == clip && _audioSource.isPlaying)
            _audioSource.Stop();
    }

    public void FreezeForVictory()
    {
        if (_rigidbody != null)
            _rigidbody.isKinematic = true;
        Debug.Log("[PlayerController] Игрок остановлен для победы.");
    }
}
