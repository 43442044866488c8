namespace NorroVel.Localizations
{
    /// <summary>
    /// Numbered as Unity's SystemLanguage, so English is 10 and Unknown is 42; the number is what
    /// prefs and lockit packs store. Hindi and Malay have no SystemLanguage number and come after
    /// Unknown. The Lang* names are the font system's aliases and share their language's number.
    /// </summary>
    public enum LocalizationLanguage
    {
        Belarusian = 3,
        Chinese = 6,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Portuguese = 28,
        Russian = 30,
        Spanish = 34,
        Turkish = 37,
        Ukrainian = 38,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42,
        Hindi = 43,
        Malay = 44,

        LangCn = Chinese,
        LangCnSimplified = ChineseSimplified,
        LangCnTraditional = ChineseTraditional,
        LangJp = Japanese,
        LangKr = Korean
    }
}
