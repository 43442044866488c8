/*
 * Item that is bound to an index when its view is set and can be deactivated.
 */
namespace NorroVel.Tools
{
    public interface IDynamicItem
    {
        void OnSetView(int index);
        void Deactivate();
    }
}
