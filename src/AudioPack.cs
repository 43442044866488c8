/*
 * Asset holding music clips indexed by track id and sound-effect clips indexed by AudioManager key
 * values.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "3rdNorroVel/Modules/Audio Pack")]
public class AudioPack : ScriptableObject
{
    [Header("Music Tracks")]
    [SerializeField] private AudioClip[] _music;
        
    [Header("Sound Tracks")]
    [SerializeField] private AudioClip[] _otherSounds;

    public AudioClip[] Music => _music;
    public AudioClip[] OtherSounds => _otherSounds;
}
