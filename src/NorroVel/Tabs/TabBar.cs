/*
 * Byte-backed tab identifier enum whose only member is Home.
 */
namespace NorroVel.Tabs
{
    public enum TabBar : byte
    {
        Home,
    }
}
