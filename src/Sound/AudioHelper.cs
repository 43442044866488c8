/*
 * Holds audio clip tables keyed by sound enums as a project asset: one table per enum type, plus a
 * night table for background locations. The generic GetClip chooses the table by matching the
 * enum's type and indexes it with the value, returning null for an enum type with no table. The
 * location overload prefers the night table when asked and falls back to the day table. The random
 * helpers pick either any clip in a given table or the clip whose key falls in an inclusive enum
 * range.
 */
using System;
using System.Collections.Generic;
using Tools;
using UnityEngine;

namespace Sound
{
    [CreateAssetMenu(fileName = "AudioHelper", menuName = "WOH/Sound/AudioHelper")]
    public class AudioHelper : ScriptableObject
    {
        public ClientSerializableDictionary<UIAudioClipTypes, AudioClip> uiAudioClips;
        public ClientSerializableDictionary<SFXUsedBottle, AudioClip> usedBottleClips;
        public ClientSerializableDictionary<SFXPlayerMiss, AudioClip> playerMissClips;
        public ClientSerializableDictionary<SFXEnemyMiss, AudioClip> enemyMissClips;
        public ClientSerializableDictionary<SFXPlayerDamage, AudioClip> playerDamageClips;
        public ClientSerializableDictionary<SFXDamageEnemy, AudioClip> enemyDamageClips;
        public ClientSerializableDictionary<SFXDamageHands, AudioClip> handsDamageClips;
        public ClientSerializableDictionary<SFXDropItem, AudioClip> dropItemClips;
        public ClientSerializableDictionary<SFXAction, AudioClip> actionClips;
        public ClientSerializableDictionary<SFXBackSoundLocation, AudioClip> backgroundClips;
        public ClientSerializableDictionary<SFXBackSoundLocation, AudioClip> backgroundClipsNight;
        public ClientSerializableDictionary<SFXCastSkill, AudioClip> castSkillClips;

        public AudioClip GetClip<TEnum>(TEnum type) where TEnum : Enum
        {
            Type enumType = typeof(TEnum);

            // Each case compares Type objects for equality, so only the exact enum matches; the
            // (object) cast boxes the generic value so it can be converted to that concrete enum.
            // SFXBackSoundLocation always reads the day table here.
            switch (enumType)
            {
                case Type when enumType == typeof(UIAudioClipTypes):
                    return uiAudioClips[(UIAudioClipTypes)(object)type];
                case Type when enumType == typeof(SFXUsedBottle):
                    return usedBottleClips[(SFXUsedBottle)(object)type];
                case Type when enumType == typeof(SFXPlayerMiss):
                    return playerMissClips[(SFXPlayerMiss)(object)type];
                case Type when enumType == typeof(SFXEnemyMiss):
                    return enemyMissClips[(SFXEnemyMiss)(object)type];
                case Type when enumType == typeof(SFXPlayerDamage):
                    return playerDamageClips[(SFXPlayerDamage)(object)type];
                case Type when enumType == typeof(SFXDamageEnemy):
                    return enemyDamageClips[(SFXDamageEnemy)(object)type];
                case Type when enumType == typeof(SFXDamageHands):
                    return handsDamageClips[(SFXDamageHands)(object)type];
                case Type when enumType == typeof(SFXDropItem):
                    return dropItemClips[(SFXDropItem)(object)type];
                case Type when enumType == typeof(SFXAction):
                    return actionClips[(SFXAction)(object)type];
                case Type when enumType == typeof(SFXBackSoundLocation):
                    return backgroundClips[(SFXBackSoundLocation)(object)type];
                case Type when enumType == typeof(SFXCastSkill):
                    return castSkillClips[(SFXCastSkill)(object)type];
            }

            return null;
        }

        public AudioClip GetClip(SFXBackSoundLocation type, bool isNight = false)
        {
            if (!isNight)
                return GetClip<SFXBackSoundLocation>(type);

            // A missing or unassigned night entry fails the Unity null check on clip, so that
            // location plays its day clip instead.
            backgroundClipsNight.TryGetValue(type, out var clip);
            if (!clip)
                return GetClip<SFXBackSoundLocation>(type);
            return clip;
        }

        public AudioClip GetRandomClip<TEnum>(ClientSerializableDictionary<TEnum, AudioClip> dictionary)
            where TEnum : Enum
        {
            // The integer Random.Range excludes its maximum, so with 4 clips the index runs from 0
            // to 3.
            var values = new List<AudioClip>(dictionary.Values);
            if (values.Count == 0)
                return null;

            int index = UnityEngine.Random.Range(0, values.Count);
            return values[index];
        }


        public AudioClip GetRandomClipInRange<TEnum>(ClientSerializableDictionary<TEnum, AudioClip> dictionary, TEnum start, TEnum end)
            where TEnum : Enum
        {
            int startInt = Convert.ToInt32(start);
            int endInt = Convert.ToInt32(end);
            
            if (endInt < startInt)
                return null;            
            // Adding 1 makes end reachable: with start 2 and end 4 the draw is 2, 3 or 4, using
            // the enums' underlying numbers from Convert.ToInt32. A drawn number without a table
            // entry returns null instead of drawing again.
            int randomInt = UnityEngine.Random.Range(startInt, endInt + 1);
            TEnum randomEnum = (TEnum)Enum.ToObject(typeof(TEnum), randomInt);
            
            if (dictionary.TryGetValue(randomEnum, out var clip))
                return clip;
            
            return null;
        }
    }
}
