/// <summary>
/// Gathers the PlayerPrefs key strings in one place. AppSettings reads and writes Music, Sounds,
/// Rate, LastRateItShowLevel, LastAppVerstion and the four DayOfClickAd keys. The template keys
/// take an index through string.Format, for example LevelStarsTemplate with 3 gives "lt_stars_3".
/// Changing a value leaves data already saved under the old key unread.
/// </summary>
internal class PlayerPrefsKeys
{
    public const string LastCompletedLevel = "lnumber";
    public const string LastRateItShowLevel = "lastRateItShowLevel";
    public const string LevelStarsTemplate = "lt_stars_{0}";
    public const string LevelScoreTemplate = "lt_points_{0}";
    public const string LevelHashTemplate = "lt_hash_{0}";

    public const string UserEnergy = "energy";
    public const string UserEnergyTimer = "energy_time";
    public const string UserGender = "Gender";
    public const string UserName = "NickName";

    public const string Sounds = "SoundStatusKey";
    public const string Music = "MusicStatusKey";
    public const string Rate = "rate_it_key";
    public const string LastAppVerstion = "version";

    public const string ServerTimeDifference = "server_time";
    public const string ServerTimeChanged = "is_server_time_changed";

    public const string UserScoreMax = "UserScoreMax";

    public const string DayOfClickAdBaner = "DayOfClickAdBaner";
    public const string DayOfClickAdInterstitial = "DayOfClickAdInterstitial";
    public const string DayOfClickAdRewardedVideo = "DayOfClickAdRewardedVideo";
    public const string DayOfClickAdVideo = "DayOfClickAdVideo";
}
