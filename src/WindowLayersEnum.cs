/// <summary>
/// Window layers from Fullscreen 0 to Hint 5, with Fullscreen as the default.
/// </summary>
public enum WindowLayersEnum
{
    Fullscreen,
    Popup,
    Splash,
    Reward,
    Drag,
    Hint
}
