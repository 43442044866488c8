/*
 * Slides a window in from one side of its parent and out to another with DOTween, offsetting it by
 * the parent rect's size times _multiplierPos. Show places the window offscreen, runs the base
 * show, then eases it to the centre. Hide snaps it to the centre, eases it out, then runs the base
 * hide. A missing RectTransform falls back to the window's own, and where there is still none the
 * slide steps are skipped.
 */
using DG.Tweening;
using UnityEngine;

namespace NorroVel.Windows
{
    public class BaseWindowAnimatedPos : BaseWindow
    {
        [Header("Animations")]
        [SerializeField] protected RectTransform _windowTransform;
        [SerializeField] protected Tabs.Side _showSide = Tabs.Side.Top;
        [SerializeField] protected Tabs.Side _hideSide = Tabs.Side.Bottom;
        [SerializeField] protected float _multiplierPos = 1f;
        protected Rect _parentSize;
        protected bool _inited;
        
        public override void InitializeWindow(WindowsManager manager)
        {
            base.InitializeWindow(manager);

            if(_windowTransform == null)
                _windowTransform = GetComponent<RectTransform>();
        }
        
        /// <summary>
        /// Replaces the sides set in the inspector; the change takes effect on the next Show or
        /// Hide.
        /// </summary>
        public void PreInitializeAnimation(Tabs.Side showSide, Tabs.Side hideSide)
        {
            _showSide = showSide;
            _hideSide = hideSide;
        }
        protected Rect GetParentSize
        {
            get
            {
                // While _inited is false, the parent rect is read again on every access, so
                // changes to the parent's size are picked up.
                if(!_inited)
                    _parentSize = (transform.parent as RectTransform).rect;
                
                return _parentSize;
            }
        }

        protected Vector2 GetPos(Tabs.Side side)
        {
            switch (side)
            {
                case Tabs.Side.Left:
                    // With a parent 1080 wide and a multiplier of 1, Left gives (-1080, 0), one
                    // full width offscreen.
                    return new Vector2(-GetParentSize.width * _multiplierPos, 0);
                case Tabs.Side.Right:
                    return new Vector2(GetParentSize.width * _multiplierPos, 0);
                case Tabs.Side.Top:
                    return new Vector2(0, GetParentSize.height * _multiplierPos);
                case Tabs.Side.Bottom:
                    return new Vector2(0, -GetParentSize.height * _multiplierPos);
                default:
                    return Vector2.zero;
            }
        }

        public override void ShowFast()
        {
            _windowTransform.anchoredPosition = Vector2.zero;
            base.ShowFast();
        }
        
        public override Sequence Hide()
        {
            Sequence sequence = DOTween.Sequence();
            // Without a transform, the empty sequence is returned and base.Hide is not appended.
            if(_windowTransform == null)
                return sequence;
            _windowTransform.anchoredPosition = Vector2.zero;
            sequence.Append(_windowTransform.DOAnchorPos(GetPos(_hideSide), 0.3f).SetEase(Ease.InSine));
            sequence.Append(base.Hide());
            return sequence;
        }

        public override Sequence Show()
        {
            if(_windowTransform != null)
                _windowTransform.anchoredPosition = GetPos(_showSide);
            Sequence sequence = DOTween.Sequence();
            sequence.Append(base.Show());
            if(_windowTransform == null)
                return sequence;
            sequence.Append(_windowTransform.DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.OutSine));
            return sequence;
        }
    }
}
