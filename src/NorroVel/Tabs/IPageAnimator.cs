/*
 * Defines page directions and a page animator that adds tweened directional show and hide, a
 * prepare step and a repeat-click callback.
 */
using DG.Tweening;
using System;

namespace NorroVel.Tabs
{
    public enum Side  //Page Animator Show/Hide
    {
        Left,
        Right,
        Top,
        Bottom
    }
    public interface IPageAnimator : IViewAnimator
    {
        public Action OnClickRepeat   { get; }
        public void InitializeOnRepeatAction(Action action);

        public Tween Show(Side side);
        public Tween Hide(Side side);
        public void Prepare();
    }
}
