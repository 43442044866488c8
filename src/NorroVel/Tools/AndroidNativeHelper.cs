namespace NorroVel.Tools
{
    /// <summary>
    /// Declares no members, so it holds no state and does nothing.
    /// </summary>
    public class AndroidNativeHelper
    {
    }
}
