/*
 * Groups string constants used as keys: PlayerPrefs keys, store product keys, the language setting
 * key and NPC type names. The nested classes only namespace them, and nothing here holds state.
 */
namespace Assets.Script.DataManagers
{
    public class GameConstants
    {
        // Игровые константы
        public const string PrivacyUrl = "";
        public const string TermsUrl = "";
        public const string GdprAcceptValueKey = "gdpr_accept_value";

        #region PlayerPrefs

        /// <summary>
        /// Changing any of these strings makes PlayerPrefs lookups miss data saved under the old
        /// key.
        /// </summary>
        public class PlayerPrefsKeys
        {
            public const string AnalyticsUserId = "uid";
            public const string LastDataTimeSave = "last_data_time_save";
            public const string PlayerName = "player_name";
            public const string PlayerIndex = "player_index";
            public const string SensitivitySlider = "sensitivitySlider";
            public const string MusicSlider = "musicSlider";
            public const string SoundSlider = "soundSlider";
        }

        #endregion

        #region IapProducts

        /// <summary>
        /// IapController uses SubscriptionKey both to register its product and to recognise that
        /// product's purchase.
        /// </summary>
        public static class Products
        {
            public const string RemoveAdsKey = "remove_ads";
            public const string SubscriptionKey = "premiumsub";
        }

        #endregion

        #region Localization

        public class Localization
        {
            public const string LanguageCurrentKey = "language";
        }

        #endregion

        #region NPC

        /// <summary>
        /// Some values contain spaces and a name need not match its value, as Captain holds "Skill
        /// Trainer", so code should compare against the constant.
        /// </summary>
        public static class NPCTypes
        {
            public const string Gatekeeper = "Gatekeeper";
            public const string Trader = "Trader";
            public const string MagicTrader = "Magic Trader";
            public const string Blacksmith = "Blacksmith";
            public const string Guard = "Guard";

            public const string Captain = "Skill Trainer";
            public const string ArmorTrader = "Armor Trader";
            public const string Quest = "Quest";
            public const string WeaponTrader = "Weapon Trader";
            public const string WarehouseKeeper = "WarehouseKeeper";
            public const string Skipper = "Skipper";
        }

        #endregion
    }
}
