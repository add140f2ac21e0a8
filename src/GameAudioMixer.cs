using UnityEngine;

public enum SfxCategory
{
    UI
}

/// <summary>
/// Applies the volume saved for a sound category (PlayerPrefs key "Volume" + category) to a source.
/// </summary>
public static class GameAudioMixer
{
    public static void Bind(SfxCategory category, AudioSource source)
    {
        source.volume = PlayerPrefs.GetFloat("Volume" + category, 1f);
    }
}
