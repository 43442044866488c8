/*
 * Holds the app's audio toggles, rate-prompt data, last seen app version and four ad-click day
 * counters as one lazily created singleton backed by PlayerPrefs. Callers use Instance, then
 * Initialize, which loads the stored values and then compares the running version with the stored
 * one. Save writes every value back. Setting IsMusicOn or IsSoundsOn raises MusicChanged or
 * SoundsChanged through the protected On methods.
 */
using System;

using UnityEngine;

class AppSettings
{
    private static AppSettings _instance;

    /// <summary>
    /// The setter raises MusicChanged on every assignment, even when the value does not change, and
    /// Load also assigns through this setter.
    /// </summary>
    public bool IsMusicOn { get { return _isMusicOn; } set { _isMusicOn = value; OnMusicChanged(); } }
    public bool IsSoundsOn { get { return _isSoundsOn; } set { _isSoundsOn = value; OnSoundsChanged(); } }
    /// <summary>
    /// Persisted under the Rate key, but Initialize always overwrites the loaded value in
    /// CheckAppVersion.
    /// </summary>
    public bool IsNewVertion { get; set; }

    public event Action MusicChanged;
    public event Action SoundsChanged;

    /// <summary>
    /// Read once, when the type is first initialised, and compared with _lastAppVerstion in
    /// CheckAppVersion.
    /// </summary>
    public static readonly string AppVersion = Application.version;
    public int LastRateItShowLevel { get; set; }

    public int DayOfClickAdBaner { get { return _dayOfClickAdBaner; } set { _dayOfClickAdBaner = value; } }
    public int DayOfClickAdInterstitial { get { return _dayOfClickAdInterstitial; } set { _dayOfClickAdInterstitial = value; } }
    public int DayOfClickAdRewardedVideo { get { return _dayOfClickAdRewardedVideo; } set { _dayOfClickAdRewardedVideo = value; } }
    public int DayOfClickAdVideo { get { return _dayOfClickAdVideo; } set { _dayOfClickAdVideo = value; } }

    private bool _isMusicOn;
    private bool _isSoundsOn;
    private string _lastAppVerstion;
    private int _dayOfClickAdBaner;
    private int _dayOfClickAdInterstitial;
    private int _dayOfClickAdRewardedVideo;
    private int _dayOfClickAdVideo;
    public static object StorageDataPath { 
        get { return Application.dataPath; } 
    }

    public static AppSettings Instance
    {
        // The instance is created on first access, so the constructor's defaults apply before
        // Initialize has loaded anything.
        get { return _instance ?? (_instance = new AppSettings()); }
    }

    private AppSettings()
    {
        // Both toggles default to on and keep that value when Load finds no stored key. No handler
        // can be attached yet, so the events fire to nobody.
        IsMusicOn = true;
        IsSoundsOn = true;
    }

    public void Initialize()
    {
        // Load must run first so that _lastAppVerstion holds the stored version before
        // CheckAppVersion compares against it.
        Load();
        CheckAppVersion();
    }

    private void Load()
    {
        if (PlayerPrefs.HasKey(PlayerPrefsKeys.Music))
        {
            // Booleans are stored as 1 or 0, and any stored value other than 1 reads as false.
            IsMusicOn = PlayerPrefs.GetInt(PlayerPrefsKeys.Music) == 1 ? true : false;
        }

        if (PlayerPrefs.HasKey(PlayerPrefsKeys.Sounds))
        {
            IsSoundsOn = PlayerPrefs.GetInt(PlayerPrefsKeys.Sounds) == 1 ? true : false;
        }

        if (PlayerPrefs.HasKey(PlayerPrefsKeys.Rate))
        {
            IsNewVertion = PlayerPrefs.GetInt(PlayerPrefsKeys.Rate) == 1 ? true : false;
        }

        if (PlayerPrefs.HasKey(PlayerPrefsKeys.LastRateItShowLevel))
        {
            LastRateItShowLevel = PlayerPrefs.GetInt(PlayerPrefsKeys.LastRateItShowLevel);
        }

        if (PlayerPrefs.HasKey(PlayerPrefsKeys.LastAppVerstion))
        {
            _lastAppVerstion = PlayerPrefs.GetString(PlayerPrefsKeys.LastAppVerstion);
        }

        if (PlayerPrefs.HasKey(PlayerPrefsKeys.DayOfClickAdBaner))
        {
            _dayOfClickAdBaner = PlayerPrefs.GetInt(PlayerPrefsKeys.DayOfClickAdBaner, 0);
        }

        if (PlayerPrefs.HasKey(PlayerPrefsKeys.DayOfClickAdInterstitial))
        {
            _dayOfClickAdInterstitial = PlayerPrefs.GetInt(PlayerPrefsKeys.DayOfClickAdInterstitial, 0);
        }

        if (PlayerPrefs.HasKey(PlayerPrefsKeys.DayOfClickAdVideo))
        {
            _dayOfClickAdVideo = PlayerPrefs.GetInt(PlayerPrefsKeys.DayOfClickAdVideo, 0);
        }

        if (PlayerPrefs.HasKey(PlayerPrefsKeys.DayOfClickAdRewardedVideo))
        {
            _dayOfClickAdRewardedVideo = PlayerPrefs.GetInt(PlayerPrefsKeys.DayOfClickAdRewardedVideo, 0);
        }
    }

    private void CheckAppVersion()
    {
        // On a first launch no version key exists, so _lastAppVerstion is still null and the
        // branch runs. For example, a stored "1.0" with a running "1.1" sets IsNewVertion true and
        // saves "1.1". The next launch then takes the false path.
        if (AppVersion != _lastAppVerstion)
        {
            IsNewVertion = true;
            _lastAppVerstion = AppVersion;
            Save();
            return;
        }

        IsNewVertion = false;
    }

    public void Save()
    {
        // Each value goes under its own PlayerPrefsKeys constant, mirroring the keys read in Load.
        PlayerPrefs.SetInt(PlayerPrefsKeys.Music, IsMusicOn ? 1 : 0);
        PlayerPrefs.SetInt(PlayerPrefsKeys.Sounds, IsSoundsOn ? 1 : 0);
        PlayerPrefs.SetInt(PlayerPrefsKeys.Rate, IsNewVertion ? 1 : 0);
        PlayerPrefs.SetInt(PlayerPrefsKeys.LastRateItShowLevel, LastRateItShowLevel);
        PlayerPrefs.SetString(PlayerPrefsKeys.LastAppVerstion, _lastAppVerstion);
        PlayerPrefs.SetInt(PlayerPrefsKeys.DayOfClickAdBaner, _dayOfClickAdBaner);
        PlayerPrefs.SetInt(PlayerPrefsKeys.DayOfClickAdInterstitial, _dayOfClickAdInterstitial);
        PlayerPrefs.SetInt(PlayerPrefsKeys.DayOfClickAdRewardedVideo, _dayOfClickAdRewardedVideo);
        PlayerPrefs.SetInt(PlayerPrefsKeys.DayOfClickAdVideo, _dayOfClickAdVideo);
    }

    protected virtual void OnMusicChanged()
    {
        var handler = MusicChanged;
        if (handler != null) handler();
    }

    protected virtual void OnSoundsChanged()
    {
        var handler = SoundsChanged;
        if (handler != null) handler();
    }
}
