/*
 * Font weight kinds with explicit codes 0 to 3, with Multi as 3.
 */
namespace NorroVel.Localizations
{
    public enum FontType
    {
        Heavy = 0,
        Medium = 1,
        Regular = 2,
        Multi = 3
    }
}
