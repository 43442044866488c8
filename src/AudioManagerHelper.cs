/*
 * Singleton holding the audio pack and sources that AudioManager reads through Instance. The first
 * instance to wake becomes Instance: it is moved to the scene root, kept across scene loads, and
 * raises Initialized. Any later copy destroys its own GameObject.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class AudioManagerHelper : MonoBehaviour
{
    public static event Action Initialized;
    
    #region Helpers

    private static AudioManagerHelper _instance;
    public static AudioManagerHelper Instance => _instance;

    #endregion Helpers

    #region Variables

    public AudioPack _audioPack;
    
    public AudioSource[] _sourcesOneSound;
    public AudioSource _sourceBackgroundMusic;

    #endregion Variables

    private int _soundIndex = 0;

    #region Unity API

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            // Moved to the root before being marked to persist across scene loads.
            transform.SetParent(null);
            PurrNet.UnityProxy.DontDestroyOnLoad(gameObject);
            Initialized?.Invoke();
        }
        else
        {
            if (_instance != this)
            {
                PurrNet.UnityProxy.Destroy(gameObject);
            }
        }
    }

    #endregion Unity API

    #region API

    public AudioSource GetSource()
    {
        // The counter grows on each call and wraps by the modulo. With 3 sources, calls return
        // sources 0, 1, 2, 0.
        return _sourcesOneSound[_soundIndex++ % _sourcesOneSound.Length];
    }

    #endregion API
}
