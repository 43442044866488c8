namespace Bratalix.Tcf.Models.Components.ConsentString
{
    /// <summary>
    /// The core segment of a consent string.
    /// </summary>
    public class CoreString
    {
    }
}
