using DG.Tweening;

namespace NorroVel.Tabs
{
    /// <summary>
    /// Fast variants switch state at once; the others return a DOTween Tween so callers can chain
    /// or kill it.
    /// </summary>
    public interface IViewAnimator
    {
        //using when switch page
        public void HideFast();
        public void ShowFast();
        //Animation
        public Tween Hide();
        public Tween Show();
    }
}
