using DG.Tweening;

namespace NorroVel.Windows
{
    /// <summary>
    /// Something WindowsManager can show and hide, either animated through the returned sequence or
    /// at once.
    /// </summary>
    public interface IShowable
    {
        Sequence Show();
        Sequence Hide();
        void ShowFast();
        void HideFast();
    }
}
