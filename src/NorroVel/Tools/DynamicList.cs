/*
 * Recycles a fixed set of view items over a longer data range, as in a scrolling list. _startIndex
 * is the data index shown by the first item, and item i shows _startIndex + i. The two shift
 * methods move one item from one end of the list to the other and give it the next or previous
 * data index, so only that item is refreshed.
 */
using System.Collections;
using System.Collections.Generic;

namespace NorroVel.Tools
{
    public class DynamicList<T> where T : IDynamicItem
    {
        private readonly List<T> _list;
        private int _startIndex;
        private bool _useCoroutine;
        private int _sizeOfFullList;


        public List<T> Items => _list;
        public int Count { get; }

        public DynamicList(List<T> list, int sizeOfFullList, bool useCoroutine = true)
        {
            _list = list;
            _sizeOfFullList = sizeOfFullList;
            // Count is taken once here, so items later added to or removed from the passed list
            // are not counted.
            Count = list.Count;
            _useCoroutine = useCoroutine;
        }

        public void Initialize(int startIndex, int newSizeOfFullList = -1)
        {
            // The default of -1, or any value up to 0, keeps the current full size.
            if (newSizeOfFullList > 0)
            {
                _sizeOfFullList = newSizeOfFullList;
            }
            
            // When all the data fits in the items, the start is forced to 0. Example: 5 items over
            // 20 entries with startIndex 7 show entries 7–11.
            if (_sizeOfFullList > Count)
            {
                _startIndex = startIndex;
            }
            else
            {
                _startIndex = 0;
            }
            
            UpdateViews();
        }
        
        public virtual void UpdateViews()
        {
            if (_useCoroutine)
            {
                CoroutineManager.StartCoroutineStatic(UpdateViewsCoroutine());
            }
            else
            {
                for (var i = 0; i < Count; i++)
                {
                    _list[i].OnSetView(_startIndex + i);
                }
            }

        }

        /// <summary>
        /// Refreshes one item per frame; _startIndex is read as each item runs, so a shift during
        /// the loop affects the items not yet refreshed.
        /// </summary>
        private IEnumerator UpdateViewsCoroutine()
        {
            for (var i = 0; i < Count; i++)
            {
                _list[i].OnSetView(_startIndex + i);
                yield return null;
            }
        }

        public void Deactivate()
        {
            for (var i = 0; i < Count; i++)
            {
                _list[i].Deactivate();
            }
        }


        /// <summary>
        /// Example: with start 7 and 5 items, the last item moves to the front, the start becomes 6
        /// and that item shows 6.
        /// </summary>
        public bool FromEndToStart()
        {
            if (_startIndex > 0)
            {
                _startIndex--;

                var lastItem = _list[Count - 1];
                _list.RemoveAt(Count - 1);
                _list.Insert(0, lastItem);
                lastItem.OnSetView(_startIndex);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Example: with start 7 and 5 items, the start becomes 8 and the former first item moves
        /// to the end, showing 8 + 5 − 1 = 12. No upper bound is checked, so the caller decides
        /// when the data ends.
        /// </summary>
        public bool FromStartToEnd()
        {
            _startIndex++;

            var firstItem = _list[0];
            _list.RemoveAt(0);
            _list.Add(firstItem);
            firstItem.OnSetView(_startIndex + Count - 1);
            return true;
        }
    }
}
