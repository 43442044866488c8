/*
 * Controls a status bar's visibility and light or black theme, and reports its height.
 */
namespace NorroVel.Wrappers.StatusBar
{
    public enum StatusBarTheme { Light, Black }
    public interface IStatusBar
    {
        void SetActive(bool active, StatusBarTheme theme);
        void SetTheme(StatusBarTheme theme);

        int BarHeight();
    }
}
