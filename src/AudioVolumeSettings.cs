/// <summary>
/// The current music and sound effect volumes, 0 to 1, shared by every audio player; both start
/// at full volume until the settings are applied.
/// </summary>
public static class AudioVolumeSettings
{
    public static float BackgroundMusicVolume { get; private set; } = 1f;
    public static float SoundEffectsVolume { get; private set; } = 1f;

    public static void Apply(float backgroundMusicVolume, float soundEffectsVolume)
    {
        BackgroundMusicVolume = backgroundMusicVolume;
        SoundEffectsVolume = soundEffectsVolume;
    }
}
