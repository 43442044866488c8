/// <summary>
/// Shared strings: a hero prefab folder, a default player name and prompt, and three message type
/// labels; only HeroesPath is const.
/// </summary>
public class ConstantsGame
{
    public const string HeroesPath = "Assets/Prefabs/Heroes/Sample Hero/";
    public static string DefaultName = "Noob";
    public static string DefaultInput = "Enter Your Name";

    public static string TypeMessageWarning = "Warning";
    public static string TypeMessageError = "Error";
    public static string TypeMessageInfo = "Info";
}
