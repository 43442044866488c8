/*
 * Plays game sound effects and applies the volume settings from AppData to the audio system. Awake
 * publishes the component as the static Instance and subscribes ApplyCurrentSettings to settings
 * changes and to audio-manager initialization, so volumes are reapplied whenever either one
 * changes or becomes ready. Each Play method first returns in batch-mode player builds. Most of
 * them then check that the requested enum value is one they support, fetch the clip from the
 * serialized AudioHelper and play it through AudioManager<UIAudioClipTypes>. Unsupported values
 * are logged and produce no sound.
 */
using Assets.Script.Shared;
using Data;
using UnityEngine;
using SoundClip = AudioKeys.SoundClip;

namespace Sound
{
    public class AudioGameManager : MonoBehaviour
    {
        /// <summary>
        /// These are the highest enum values accepted by the matching PlaySoundDamage and
        /// PlaySoundCast overloads. Any value above its limit is logged and not played.
        /// </summary>
        private const uint LAST_ENEMY_DAMAGE_SOUND = 46;
        private const uint LAST_PLAYER_DAMAGE_SOUND = 36;
        private const uint LAST_CAST_SKILL_SOUND = 19;

        public static AudioGameManager Instance { get; private set; }
        /// <summary>
        /// This is true only in a batch-mode build outside the editor. Headless runs skip clip
        /// lookup and playback, while batch runs inside the editor still play.
        /// </summary>
        private static bool ShouldSkipPlayback => !Application.isEditor && Application.isBatchMode;
        /// <summary>
        /// This must be assigned in the inspector, because every Play method calls it directly to
        /// get its clips.
        /// </summary>
        [SerializeField] private AudioHelper audioHelper;


        private void Awake()
        {
            Instance = this;
            // Both subscriptions are removed in OnDestroy. The Initialized hook covers an audio
            // manager that is created after this component, when the immediate call below finds no
            // instance and returns early.
            AppData.OnChangeSettings += ApplyCurrentSettings;
            AudioManagerHelper.Initialized += ApplyCurrentSettings;
            ApplyCurrentSettings();
        }

        private void Start()
        {
            // The settings are applied again in Start, after every Awake in the scene has run, so
            // an audio manager set up in another object's Awake is picked up.
            ApplyCurrentSettings();
        }

        public void ApplyCurrentSettings()
        {
            var audioManager = AudioManagerHelper.Instance;
            // While no audio manager instance is available, nothing changes; the Initialized
            // subscription retries later.
            if (!audioManager)
                return;

            // Sliders are scaled by a tenth: a slider of 7 gives 0.7 volume, and a slider of 10
            // gives full volume 1.0.
            var musicVolume = AppData.MusicSlider / 10f;
            var soundVolume = AppData.SoundSlider / 10f;

            AudioVolumeSettings.Apply(musicVolume, soundVolume);

            // The shared settings are applied first. Then the background source and every one-shot
            // source are set directly, so sounds that are already playing pick up the new volume.
            audioManager._sourceBackgroundMusic.volume = musicVolume;

            foreach (var source in audioManager._sourcesOneSound)
                source.volume = soundVolume;

            // A slider at 0 also disables its channel through the audio manager, on top of the
            // zero volume set above. Any positive value enables the channel again.
            IsMusicOn = AppData.MusicSlider > 0f;
            IsSoundOn = AppData.SoundSlider > 0f;
        }

        /// <summary>
        /// Unsubscribes from both events so they stop calling into a destroyed component, and
        /// clears the static Instance.
        /// </summary>
        private void OnDestroy()
        {
            AppData.OnChangeSettings -= ApplyCurrentSettings;
            AudioManagerHelper.Initialized -= ApplyCurrentSettings;
            Instance = null;
        }

        /// <summary>
        /// These pass through to the static enabled flags of AudioManager&lt;SoundClip&gt;.
        /// ApplyCurrentSettings rewrites them from the sliders, so a direct set here lasts only
        /// until the next settings change.
        /// </summary>
        public bool IsMusicOn
        {
            get => AudioManager<SoundClip>.MusicEnabled;
            set => AudioManager<SoundClip>.SetMusicEnabled(value);
        }

        public bool IsSoundOn
        {
            get => AudioManager<SoundClip>.SoundsEnabled;
            set => AudioManager<SoundClip>.SetSoundsEnabled(value);
        }

        public AudioHelper AudioHelper => audioHelper;

        /// <summary>
        /// Returns the clip that was played, or null when playback is skipped, the type is out of
        /// range, or AudioHelper has no clip for it.
        /// </summary>
        public AudioClip PlaySoundDamage(SFXDamageEnemy type)
        {
            if (ShouldSkipPlayback)
                return null;
            // The uint cast also rejects negative enum values: -1 becomes 4294967295, which is
            // above the limit.
            if ((uint)type <= LAST_ENEMY_DAMAGE_SOUND)
            {
                var clip = audioHelper.GetClip(type);
                if (clip)
                    AudioManager<UIAudioClipTypes>.Play(clip);
                return clip;
            }

            DebugLogger.Log($"Cant play sound! Object type '{type}' is not supported!");
            return null;
        }

        /// <summary>
        /// Follows the same flow as the enemy overload, checked against the player damage limit.
        /// </summary>
        public AudioClip PlaySoundDamage(SFXPlayerDamage type)
        {
            if (ShouldSkipPlayback)
                return null;
            if ((uint)type <= LAST_PLAYER_DAMAGE_SOUND)
            {
                var clip = audioHelper.GetClip(type);
                if (clip)
                    AudioManager<UIAudioClipTypes>.Play(clip);
                return clip;
            }

            DebugLogger.Log($"Cant play sound! Object type '{type}' is not supported!");
            return null;
        }

        public AudioClip PlaySoundUsed(SFXUsedBottle type)
        {
            if (ShouldSkipPlayback)
                return null;
            // Only the three bottle sizes have clips. Any other bottle value is logged and returns
            // null.
            switch (type)
            {
                case SFXUsedBottle.BottleSmall:
                case SFXUsedBottle.BottleMedium:
                case SFXUsedBottle.BottleBig:
                {
                    var clip = audioHelper.GetClip(type);
                    if (clip)
                        AudioManager<UIAudioClipTypes>.Play(clip);
                    return clip;
                }

                default:
                    DebugLogger.Log($"Cant play sound! Object type '{type}' is not supported!");
                    break;
            }

            return null;
        }

        public AudioClip PlaySoundCast(SFXCastSkill type)
        {
            if (ShouldSkipPlayback)
                return null;
            // Uses the same uint range check as the damage sounds, against the cast skill limit.
            if ((uint)type <= LAST_CAST_SKILL_SOUND)
            {
                var clip = audioHelper.GetClip(type);
                if (clip)
                    AudioManager<UIAudioClipTypes>.Play(clip);
                return clip;
            }

            DebugLogger.Log($"Cant play sound! Object type '{type}' is not supported!");
            return null;
        }

        /// <summary>
        /// Only the pickup, equip and unequip clips are handled here. Other UI types are logged and
        /// return null.
        /// </summary>
        public AudioClip PlaySoundUi(UIAudioClipTypes type)
        {
            if (ShouldSkipPlayback)
                return null;
            switch (type)
            {
                case UIAudioClipTypes.PickupItem:
                case UIAudioClipTypes.EquipItem:
                case UIAudioClipTypes.UnEqupItem:
                {
                    var clip = audioHelper.GetClip(type);
                    if (clip)
                        AudioManager<UIAudioClipTypes>.Play(clip);
                    return clip;
                }
                default:
                    DebugLogger.Log($"Cant play sound! Object type '{type}' is not supported!");
                    break;
            }

            return null;
        }

        /// <summary>
        /// Supported actions are listed case by case. A value missing from the list is logged
        /// instead of being looked up.
        /// </summary>
        public AudioClip PlaySoundAction(SFXAction type)
        {
            if (ShouldSkipPlayback)
                return null;
            switch (type)
            {
                case SFXAction.PickUpItem:
                case SFXAction.DropItem:
                case SFXAction.EquipItem:
                case SFXAction.UnEquipItem:
                case SFXAction.DeathPlayer:
                case SFXAction.NextDialog:
                case SFXAction.LevelUp:
                {
                    var clip = audioHelper.GetClip(type);
                    if (clip)
                        AudioManager<UIAudioClipTypes>.Play(clip);
                    return clip;
                }
                default:
                    DebugLogger.Log($"Cant play sound! Object type '{type}' is not supported!");
                    break;
            }

            return null;
        }

        /// <summary>
        /// Location ambience goes through the same AudioManager&lt;UIAudioClipTypes&gt;.Play call
        /// as every other effect. Values outside the listed locations are logged and return null.
        /// </summary>
        public AudioClip PlaySoundLocation(SFXBackSoundLocation type)
        {
            if (ShouldSkipPlayback)
                return null;
            switch (type)
            {
                case SFXBackSoundLocation.TalkingIsland_Village:
                case SFXBackSoundLocation.TalkingIsland_SandVillage:
                case SFXBackSoundLocation.TalkingIsland_SeaPort:
                case SFXBackSoundLocation.TalkingIsland_RoadToSaePort:
                case SFXBackSoundLocation.TalkingIsland_HouseOfForester:
                case SFXBackSoundLocation.TalkingIsland_LakesOfForester:
                case SFXBackSoundLocation.TalkingIsland_ForgottenGarden:
                case SFXBackSoundLocation.TalkingIsland_FieldOfFear:
                case SFXBackSoundLocation.TalkingIsland_Water:
                case SFXBackSoundLocation.TalkingIsland_Volcano:

                case SFXBackSoundLocation.TalkingIsland_Canyon:
                case SFXBackSoundLocation.TalkingIsland_Ocean:
                {
                    var clip = audioHelper.GetClip(type);
                    if (clip)
                        AudioManager<UIAudioClipTypes>.Play(clip);
                    return clip;
                }
                default:
                    DebugLogger.Log($"Cant play sound! Object type '{type}' is not supported!");
                    break;
            }

            return null;
        }

        /// <summary>
        /// Picks a random clip from the player miss list on each call. If GetRandomClip yields no
        /// clip, nothing plays.
        /// </summary>
        public void PlayMissSound()
        {
            if (ShouldSkipPlayback)
                return;
            var clip = audioHelper.GetRandomClip(audioHelper.playerMissClips);
            if (clip)
                AudioManager<UIAudioClipTypes>.Play(clip);
        }

        /// <summary>
        /// Works the same way as PlayMissSound, but draws from the enemy miss list.
        /// </summary>
        public void PlayMissEnemySound()
        {
            if (ShouldSkipPlayback)
                return;
            var clip = audioHelper.GetRandomClip(audioHelper.enemyMissClips);
            if (clip)
                AudioManager<UIAudioClipTypes>.Play(clip);
        }

        /// <summary>
        /// Unlike the typed Play methods, this returns nothing. An unsupported value or a missing
        /// clip simply leaves silence.
        /// </summary>
        public void PlayDropSound(SFXDropItem type)
        {
            if (ShouldSkipPlayback)
                return;
            AudioClip clip = null;
            // The variant passed in does not choose the clip. Each numbered value maps to its
            // group, and a random clip from that group's range in dropItemClips is used. For
            // example, DropWeapon2 may play the DropWeapon1 clip.
            switch (type)
            {
                case SFXDropItem.DropWeapon1:
                case SFXDropItem.DropWeapon2:
                    clip = audioHelper.GetRandomClipInRange(audioHelper.dropItemClips, SFXDropItem.DropWeapon1, SFXDropItem.DropWeapon2);
                    break;
                case SFXDropItem.DropMoney1:
                case SFXDropItem.DropMoney2:
                    clip = audioHelper.GetRandomClipInRange(audioHelper.dropItemClips, SFXDropItem.DropMoney1, SFXDropItem.DropMoney2);
                    break;
                case SFXDropItem.DropItem1:
                case SFXDropItem.DropItem2:
                    clip = audioHelper.GetRandomClipInRange(audioHelper.dropItemClips, SFXDropItem.DropItem1, SFXDropItem.DropItem2);
                    break;
                // Bottles have a single clip, fetched directly rather than from a range.
                case SFXDropItem.DropBottle:
                    clip = audioHelper.GetClip(SFXDropItem.DropBottle);
                    break;
                case SFXDropItem.DropArmor1:
                case SFXDropItem.DropArmor2:
                    clip = audioHelper.GetRandomClipInRange(audioHelper.dropItemClips, SFXDropItem.DropArmor1, SFXDropItem.DropArmor2);
                    break;
                case SFXDropItem.DropAccessories1:
                case SFXDropItem.DropAccessories2:
                case SFXDropItem.DropAccessories3:
                    // Accessories span three values, so their range runs from the first value to
                    // the third.
                    clip = audioHelper.GetRandomClipInRange(audioHelper.dropItemClips, SFXDropItem.DropAccessories1, SFXDropItem.DropAccessories3);
                    break;
                default:
                    DebugLogger.Log($"Cant play sound! Object type '{type}' is not supported!");
                    break;
            }

            // clip stays null in the default case, so only supported types reach playback.
            if (clip)
                AudioManager<UIAudioClipTypes>.Play(clip);
        }

        /// <summary>
        /// Plays a random clip from the hands damage list.
        /// </summary>
        public void PlayDamageHandsSound()
        {
            if (ShouldSkipPlayback)
                return;
            var clip = audioHelper.GetRandomClip(audioHelper.handsDamageClips);
            if (clip)
                AudioManager<UIAudioClipTypes>.Play(clip);
        }
    }
}
