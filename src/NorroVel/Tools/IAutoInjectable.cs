namespace NorroVel.Tools
{
    /// <summary>
    /// Marks a class whose [Inject] members are filled from the container; the marker itself
    /// carries no members.
    /// </summary>
    public interface IAutoInjectable
    {
    }
}
