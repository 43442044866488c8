/*
 * Slides a window between one side of its parent and the centre, with an optional overshoot to
 * _dragPos before it settles. Show and Hide switch _canvas on and off directly rather than calling
 * the base show and hide. Both expect _windowTransform to be assigned, either in the inspector or
 * by InitializeWindow.
 */
using DG.Tweening;
using UnityEngine;

namespace NorroVel.Windows
{
    public class BaseWindowAnimatedPosWithDrag : BaseWindow
    {
        [Header("Animations")]
        [SerializeField] protected RectTransform _windowTransform;
        [SerializeField] protected Tabs.Side _showSide = Tabs.Side.Top;
        [SerializeField] protected Tabs.Side _hideSide = Tabs.Side.Bottom;
        [SerializeField] protected float _multiplierPos = 1f;
        [SerializeField] private bool _drag = false;
        [SerializeField] private Vector2 _dragPos = new Vector2();
        private Rect _parentSize;
        private bool _inited;
        
        public override void InitializeWindow(WindowsManager manager)
        {
            base.InitializeWindow(manager);

            if(_windowTransform == null)
                _windowTransform = GetComponent<RectTransform>();
        }
        
        private Rect GetParentSize
        {
            get
            {
                if(!_inited)
                    _parentSize = (transform.parent as RectTransform).rect;
                
                return _parentSize;
            }
        }

        private Vector2 GetPos(Tabs.Side side)
        {
            switch (side)
            {
                case Tabs.Side.Left:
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
        public override void HideFast()
        {
            // Parks the window at the show side, so the next Show starts from the same place it
            // would start from anyway.
            _windowTransform.anchoredPosition = GetPos(_showSide);
            base.HideFast();
        }

        public override Sequence Show()
        {
            _windowTransform.anchoredPosition = GetPos(_showSide);
            // The canvas is turned on before the tween, so the slide-in is visible from its first
            // frame.
            _canvas.enabled = true;
            Sequence sequence = DOTween.Sequence();
            
            // With _drag on and _dragPos at (0, 40), the window eases to (0, 40) in 0.5 seconds
            // and then moves to the centre in 0.1 seconds.
            Vector2 posVector = _drag ? Vector2.zero + _dragPos : Vector2.zero;
            
            sequence.Append(_windowTransform.DOAnchorPos(posVector, 0.5f).SetEase(Ease.OutSine));

            if (_drag)
            {
                sequence.Append(_windowTransform.DOAnchorPos(Vector2.zero, 0.1f));
            }
            
            return sequence;
        }
        
        public override Sequence Hide()
        {
            _windowTransform.anchoredPosition = Vector2.zero;
            Sequence sequence = DOTween.Sequence();
            sequence.Append(_windowTransform.DOAnchorPos(GetPos(_hideSide), 0.3f).SetEase(Ease.InSine));
            // The canvas is turned off only after the slide-out ends, so the motion stays visible.
            sequence.AppendCallback(() =>
            {
                _canvas.enabled = false;
            });
            return sequence;
        }
    }
}
