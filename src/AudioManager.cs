/*
 * Plays sound effects and background music through the audio sources on the AudioManagerHelper
 * singleton, keyed by an enum whose values index AudioPack.OtherSounds. The helper must exist
 * before any member here is used. Initialize should run first: it restores the music and sound
 * flags from PlayerPrefs or from defaults, and it hooks pause and ad events so music stops during
 * pauses and ads and resumes after them. Sound effects play on a pool of one-shot sources. Music
 * plays on one source whose volume is driven by one tween at a time.
 */
using System;
using System.Linq;
using DG.Tweening;
using NorroVel.Ads;
using NorroVel.Tools;
using NorroVel.Tools.Extensions;
using UnityEngine;

public static class AudioManager<TKey> where TKey : Enum
{
    public static event Action OnChangedTrack;
     
    /// <summary>
    /// With allowRepeatingSounds, a source already playing the same clip is restarted only if its
    /// playback position is below this many seconds. At the 0.05 default, a repeat 0.03 s after the
    /// start reuses that source, and a repeat at 0.2 s takes a new pool source.
    /// </summary>
    public static float TimeToForceRestartRepeatingSound { get; set; } = 0.05f;
    /// <summary>
    /// Live music flag, set directly or through MusicEnabled. It is persisted separately through
    /// MusicEnabledSave.
    /// </summary>
    private static bool _musicEnabled = false;
    private static bool _isInitialized;
    /// <summary>
    /// Killed without completing at each sound play, so its OnComplete Stop cannot cut off the new
    /// sound.
    /// </summary>
    private static Tween _hideAndStopTween;
    /// <summary>
    /// Each music fade or stop kills this first, so only one tween writes the music volume at a
    /// time.
    /// </summary>
    private static Tween _fadingMusicTween;

    private const string MUSIC_ENABLED_KEY = "music_enabled";
    private const string SOUNDS_ENABLED_KEY = "sounds_enabled";

    #region Helpers

    /// <summary>
    /// Index into AudioPack.Music, saved under "track_id" and 0 when nothing is saved.
    /// </summary>
    private static int CurrentTrackId
    {
        get { return PlayerPrefs.GetInt("track_id", 0); }
        set { PlayerPrefs.SetInt("track_id", value); }
    }
    
    /// <summary>
    /// The setter saves PlayerPrefs at once, so the flag survives a crash.
    /// </summary>
    private static bool MusicEnabledSave
    {
        get { return PlayerPrefsExtensions.GetBool(MUSIC_ENABLED_KEY); }

        set
        {
            PlayerPrefsExtensions.SetBool(MUSIC_ENABLED_KEY, value);
            PlayerPrefs.Save();
        }
    }

    private static bool SoundsEnabledSave
    {
        get { return PlayerPrefsExtensions.GetBool(SOUNDS_ENABLED_KEY); }

        set
        {
            PlayerPrefsExtensions.SetBool(SOUNDS_ENABLED_KEY, value);
            PlayerPrefs.Save();
        }
    }

    #endregion Helpers

    public static bool IsInitialized => _isInitialized;
    
    /// <summary>
    /// Stored as the mute flag of the pool sources rather than in a field. The getter reads source
    /// 0, so the pool must hold at least one source. Neither getter nor setter persists the value.
    /// </summary>
    public static bool SoundsEnabled
    {
        get
        {
            return AudioManagerHelper.Instance._sourcesOneSound[0].mute == false;
        }
        set
        {
            var soundsEnabled = AudioManagerHelper.Instance._sourcesOneSound[0].mute == false;
            if (soundsEnabled != value)
            {
                for (int i = 0; i < AudioManagerHelper.Instance._sourcesOneSound.Length; i++)
                {
                    AudioManagerHelper.Instance._sourcesOneSound[i].mute = !value;
                }
            }
        }
    }

    /// <summary>
    /// The setter acts only on a change and applies it to playback through UpdateMusic. It does not
    /// persist the value; SetMusicNative does.
    /// </summary>
    public static bool MusicEnabled
    {
        set
        {
            if (_musicEnabled == value)
            {
                return;
            }

            _musicEnabled = value;
            UpdateMusic();
        }

        get { return _musicEnabled; }
    }

    /// <summary>
    /// A second call returns at once, so the event handlers are subscribed only once. Defaults are
    /// applied but not saved here; OnFetchComplete saves them.
    /// </summary>
    public static void Initialize(Func<bool> defaultMusicEnabledGetter, Func<bool> defaultSoundsEnabledGetter)
    {
        if (_isInitialized)
            return;
            
        // Assigned to the field rather than the property, so initialization does not start or stop
        // music.
        _musicEnabled = PlayerPrefs.HasKey(MUSIC_ENABLED_KEY) ? MusicEnabledSave : defaultMusicEnabledGetter();
        // Goes through the property, so the pool sources are muted or unmuted right away.
        SoundsEnabled = PlayerPrefs.HasKey(SOUNDS_ENABLED_KEY) ? SoundsEnabledSave : defaultSoundsEnabledGetter();

        _isInitialized = true;

        ApplicationPauseExecute.OnApplicationPauseEvent += () => OnApplicationPause(true);
        ApplicationPauseExecute.OnApplicationUnpauseEvent += () => OnApplicationPause(false);
        AdsManager.OnInterstitialShown += _ => StopAllBackgroundMusic();
        AdsManager.OnRewardedShown += _ => StopAllBackgroundMusic();
        AdsManager.OnInterstitialImpressionTracked += (_, __) => StopAllBackgroundMusic();
        AdsManager.OnRewardedImpressionTracked += (_, __) => StopAllBackgroundMusic();
        // After an ad closes, music restarts 0.1 s later only if it is not already playing and
        // MusicEnabled is true.
        AdsManager.OnInterstitialClosed += _ => MainTimer.WaitAndCall("revert_ios_music_after_pause", 0.1f, StartPlayBackgroundMusic);
        AdsManager.OnRewardedClosed += _ => MainTimer.WaitAndCall("revert_ios_music_after_pause", 0.1f, StartPlayBackgroundMusic);
    }

    /// <summary>
    /// Applies and saves defaults only for flags that have no saved value yet, so a choice the
    /// player has made is kept. The music flag is set without calling UpdateMusic, so playback
    /// changes only on the next music update.
    /// </summary>
    public static void OnFetchComplete(Func<bool> defaultMusicEnabledGetter, Func<bool> defaultSoundsEnabledGetter)
    {
        if (!PlayerPrefs.HasKey(MUSIC_ENABLED_KEY))
        {
            _musicEnabled = defaultMusicEnabledGetter();
            MusicEnabledSave = defaultMusicEnabledGetter();
        }

        if (!PlayerPrefs.HasKey(SOUNDS_ENABLED_KEY))
        {
            SoundsEnabled = defaultSoundsEnabledGetter();
            SoundsEnabledSave = defaultSoundsEnabledGetter();
        }
    }

    private static void OnApplicationPause(bool pauseStatus)
    {
        if (!_isInitialized)
        {
            return;
        }
        // On resume, the volume is restored first, and music starts after 0.1 s only if it is
        // enabled and no ad is playing.
        if (pauseStatus == false)
        {
            AudioManagerHelper.Instance._sourceBackgroundMusic.volume = AudioVolumeSettings.BackgroundMusicVolume;
            var seq = DOTween.Sequence()
                .AppendInterval(0.1f)
                .AppendCallback(() =>
                {
                    if(MusicEnabled && !AdsManager.IsRewardPlaying && !AdsManager.IsInterPlaying)
                        PlayBackgroundMusic();
                });
        }
        else
        {
            StopBackgroundMusic();
        }
    }
    
    /// <summary>
    /// Forces music on with full volume and looping, regardless of MusicEnabled.
    /// </summary>
    public static void ResetAudio()
    {
        AudioManagerHelper.Instance._sourceBackgroundMusic.UnPause();
        AudioManagerHelper.Instance._sourceBackgroundMusic.Play();
        AudioManagerHelper.Instance._sourceBackgroundMusic.mute = false;
        AudioManagerHelper.Instance._sourceBackgroundMusic.volume = AudioVolumeSettings.BackgroundMusicVolume;
        AudioManagerHelper.Instance._sourceBackgroundMusic.loop = true;
    }

    /// <summary>
    /// The enum key is converted to its integer value and used as the index, so an enum value of 2
    /// plays OtherSounds[2]. Without an audio pack, an empty sequence is returned.
    /// </summary>
    private static Tween PlaySound(TKey clip, float volume = 1, float pitch = 1, bool allowRepeatingSounds = false)
    {
        if (AudioManagerHelper.Instance._audioPack != null) 
        return PlaySoundNativeSource(AudioManagerHelper.Instance._audioPack.OtherSounds[(int)Convert.ChangeType(clip, typeof(int))], volume, pitch, true, allowRepeatingSounds);
        else return DOTween.Sequence();
    }

    /// <summary>
    /// Returns a sequence as long as the clip, so callers can wait on it or chain after it. When
    /// sounds are disabled, the sequence is empty.
    /// </summary>
    private static Tween PlaySoundNativeSource(AudioClip clip, float volume = 1, float pitch = 1, bool force = true, bool allowRepeatingSounds = false)
    {
        var seq = DOTween.Sequence();

        if (!SoundsEnabled)
        {
            return seq;
        }

        _hideAndStopTween.Kill(false);
        AudioSource source;

        if (allowRepeatingSounds)
        {
            source = AudioManagerHelper.Instance._sourcesOneSound.FirstOrDefault(s =>
                s.isPlaying && s.clip == clip && s.time < TimeToForceRestartRepeatingSound);
        }
        else
        {
            // In this mode, a source already playing the clip is replayed instead of starting a
            // second copy; force false returns without playing.
            source = AudioManagerHelper.Instance._sourcesOneSound.FirstOrDefault(s => s.isPlaying && s.clip == clip);

            if (!force && source)
            {
                return seq;
            }
        }

        if (source == null)
        {
            // Round-robin pick, which may take a source still playing another clip and cut it off.
            source = AudioManagerHelper.Instance.GetSource();
        }

        // Scaled by the global effects volume: 0.5 at a setting of 0.8 gives 0.4.
        source.volume = volume * AudioVolumeSettings.SoundEffectsVolume;
        source.pitch = pitch;
        source.clip = clip;
        source.Play();

        seq.AppendInterval(clip.length);

        return seq;
    }

    /// <summary>
    /// Starts from source 0's volume, writes the same value to every pool source down to 0, then
    /// stops them all. Volumes stay at 0 until the next play sets the volume of its own source.
    /// </summary>
    private static Tween HideAndStopSource(float duration)
    {
        var hideAndStopTween = DOTween.To(() => AudioManagerHelper.Instance._sourcesOneSound[0].volume, value =>
            {
                for (int i = 0; i < AudioManagerHelper.Instance._sourcesOneSound.Length; i++)
                    AudioManagerHelper.Instance._sourcesOneSound[i].volume = value;
            }, 0, duration)
            .OnComplete(() =>
                {
                    for (int i = 0; i < AudioManagerHelper.Instance._sourcesOneSound.Length; i++)
                    {
                        AudioManagerHelper.Instance._sourcesOneSound[i].Stop();
                    }
                });

        _hideAndStopTween = hideAndStopTween;

        return hideAndStopTween;
    }

    /// <summary>
    /// Fades from the current volume to the configured music volume over 0.1 s, and starts the
    /// source when the tween starts if it is not playing.
    /// </summary>
    private static void PlayBackgroundMusic()
    {
        _fadingMusicTween?.Kill(false);
        _fadingMusicTween = DOTween.To(() => AudioManagerHelper.Instance._sourceBackgroundMusic.volume,
            value => AudioManagerHelper.Instance._sourceBackgroundMusic.volume = value,
            AudioVolumeSettings.BackgroundMusicVolume, 0.1f).OnStart(() =>
        {
            if (!AudioManagerHelper.Instance._sourceBackgroundMusic.isPlaying)
            {
                AudioManagerHelper.Instance._sourceBackgroundMusic.Play();
            }
        });
    }

    /// <summary>
    /// Killing the fade first keeps a pending fade-in from raising the volume after the pause.
    /// </summary>
    private static void StopBackgroundMusic()
    {
        _fadingMusicTween?.Kill(false);

        AudioManagerHelper.Instance._sourceBackgroundMusic.volume = 0;
        AudioManagerHelper.Instance._sourceBackgroundMusic.Pause();
    }

    /// <summary>
    /// Lowers the music over 0.2 s without stopping it, to 0.3 by default. A later
    /// PlayBackgroundMusic restores the configured volume.
    /// </summary>
    private static void FadeBackgroundMusic(float volume = 0.3f)
    {
        _fadingMusicTween?.Kill(false);
        _fadingMusicTween = DOTween.To(() => AudioManagerHelper.Instance._sourceBackgroundMusic.volume, value => AudioManagerHelper.Instance._sourceBackgroundMusic.volume = value,
            volume, 0.2f);
    }
    
    public static void StartPlayBackgroundMusic()
    {
        if (AudioManagerHelper.Instance._sourceBackgroundMusic.isPlaying)
        {
            return;
        }
        UpdateMusic();
    }

    public static void FadeAllBackgroundMusic(float volume = 0.3f)
    {
        FadeBackgroundMusic(volume);
    }

    /// <summary>
    /// CurrentTrackId must be a valid index into Music.
    /// </summary>
    public static void PlayMusic()
    {
        AudioManagerHelper.Instance._sourceBackgroundMusic.clip = AudioManagerHelper.Instance._audioPack.Music[CurrentTrackId];
        UpdateMusic();
    }

    /// <summary>
    /// Saves the id and raises OnChangedTrack even when the clip is already set and PlayTrack
    /// changes nothing.
    /// </summary>
    public static void ChangeTrack(int trackId)
    {
        CurrentTrackId = trackId;
        PlayTrack(trackId);

        OnChangedTrack?.Invoke();
    }

    /// <summary>
    /// Does not save the id. If the clip is already assigned, playback is left untouched.
    /// </summary>
    public static void PlayTrack(int trackId)
    {
        AudioClip clip = AudioManagerHelper.Instance._audioPack.Music[trackId];
        if (clip == AudioManagerHelper.Instance._sourceBackgroundMusic.clip)
        {
            return;
        }
        
        AudioManagerHelper.Instance._sourceBackgroundMusic.clip = clip;
        UpdateMusic();
    }

    public static void StopAllBackgroundMusic()
    {
        StopBackgroundMusic();
    }

    public static void UpdateMusic()
    {
        if (MusicEnabled)
        {
            PlayBackgroundMusic();
        }
        else
        {
            StopBackgroundMusic();
        }
    }

    /// <summary>
    /// Setting the property updates playback; the next line persists the value.
    /// </summary>
    public static void SetMusicNative(bool value)
    {
        if (MusicEnabled == value)
        {
            return;
        }

        MusicEnabled = value;
        MusicEnabledSave = value;
    }

    public static void SetMusicEnabled(bool active)
    {
        SetMusicNative(active);
    }

    /// <summary>
    /// Mutes or unmutes the pool and saves the choice, only on a change.
    /// </summary>
    public static void SetSoundsEnabled(bool value)
    {
        if (SoundsEnabled == value)
        {
            return;
        }

        SoundsEnabled = value;
        SoundsEnabledSave = value;
    }

    public static Tween Play(TKey clip, float volume = 1, float pitch = 1, bool allowRepeatingSounds = false)
    {
        return PlaySound(clip, volume, pitch, allowRepeatingSounds);
    }

    public static Tween Play(AudioClip clip, float volume = 1, float pitch = 1, bool allowRepeatingSounds = false)
    {
        return PlaySoundNativeSource(clip, volume, pitch, true, allowRepeatingSounds);
    }

    /// <summary>
    /// Fades all sound-effect sources to silence over 1 s and then stops them.
    /// </summary>
    public static Tween HideSoundSource()
    {
        return HideAndStopSource(1f);
    }
}
