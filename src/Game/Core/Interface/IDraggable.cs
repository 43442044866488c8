namespace Game.Core.Interface
{
    /// <summary>
    /// Marks a UI element that can be picked up and dragged, such as a bag item, an equipped item
    /// or a skill.
    /// </summary>
    public interface IDraggable
    {
    }
}
