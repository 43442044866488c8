/*
 * Pools Unity components so they are reused instead of being instantiated and destroyed each time.
 * Initialize pre-creates DefaultSize inactive copies of OriginalPrefab, and Spawn takes an
 * inactive item or instantiates one. Despawn deactivates an item and moves it back under
 * OriginalParent, then keeps it while the inactive set is below MaxSize and destroys it otherwise.
 * Subclasses supply the sizes and the prefab and can override the create, spawn, despawn and
 * destroy hooks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NorroVel.Tools
{
    public abstract class AObjectPool<T> where T : Component
    {
        /// <summary>
        /// Items are held in hash sets, so despawning the same item twice does not store it twice.
        /// </summary>
        protected HashSet<T> _deactiveItems = new HashSet<T>();
        public HashSet<T> _activeItems = new HashSet<T>();

        private bool _inited;

        protected abstract int MaxSize { get; }
        protected abstract int DefaultSize { get; }
        protected abstract T OriginalPrefab { get; }
        protected virtual Transform OriginalParent { get; }


        public virtual void Initialize()
        {
            if (_inited)
            {
                return;
            }

            // This fill does not check MaxSize, so DefaultSize can put more items in the pool than
            // Despawn would keep.
            for (var i = 0; i < DefaultSize; i++)
            {
                var item = CreateNewItem();
                OnDespawned(item);
                _deactiveItems.Add(item);
            }
            _inited = true;
        }

        public T Spawn()
        {
            var item = default(T);

            // Before Initialize runs, or after ClearAll resets it, Spawn skips the pool and always
            // instantiates.
            if (_inited && _deactiveItems.Count > 0)
            {
                foreach (var _deactiveItem in _deactiveItems)
                {
                    // A destroyed Unity object compares equal to null, so such entries are
                    // skipped, but they stay in the set.
                    if (_deactiveItem == null)
                    {
                        continue;
                    }

                    item = _deactiveItem;
                    break;
                }
                
                if (item != null)
                {
                    _deactiveItems.Remove(item);
                }
            }

            if (item == null)
                item = CreateNewItem();

            _activeItems.Add(item);
            OnSpawned(item);

            return item;
        }

        
        public void Despawn(T item, bool forceDestroy = false)
        {
            _activeItems.Remove(item);
            OnDespawned(item);

            // Example with MaxSize 3: when three items are already pooled, the fourth despawned
            // item is destroyed.
            if (!forceDestroy && _deactiveItems.Count < MaxSize)
            {
                _deactiveItems.Add(item);
            }
            else
            {
                DestroyItem(item);
            }
        }

        public void DespawnAll(bool forceDestroy = false)
        {
            // Iterates over a copy because Despawn removes each item from _activeItems.
            foreach (var item in _activeItems.ToList())
            {
                Despawn(item, forceDestroy);
            }
        }


        /// <summary>
        /// With withDeactived false, active items go back to the pool. With true, they are
        /// destroyed along with every pooled item, and the pool is marked uninitialized so
        /// Initialize can refill it.
        /// </summary>
        public void ClearAll(bool withDeactived = false)
        {
            if (_activeItems.Count > 0)
            {
                var activeList = _activeItems.ToList();
                for (int i = activeList.Count - 1; i >= 0; i--)
                {
                    Despawn(activeList[i],withDeactived);
                }
            }

            if (withDeactived && _deactiveItems.Count > 0)
            {
                foreach (var deactiveItem in _deactiveItems)
                {
                    DestroyItem(deactiveItem);
                }
                _deactiveItems.Clear();

                _inited = false;
            }
        }


        protected virtual T CreateNewItem()
        {
            T obj = default;
            // Without OriginalParent, copies are placed under the prefab's own parent.
            if (OriginalParent != null)
            {
                obj = Object.Instantiate(OriginalPrefab, OriginalParent, false);
            }
            else
            {
                obj = Object.Instantiate(OriginalPrefab, OriginalPrefab.transform.parent, false);
            }

            OnCreated(obj);
            return obj;
        }

        protected virtual void DestroyItem(T item)
        {
            OnBeforeDestroy(item);
            Object.Destroy(item.gameObject);
        }

        protected virtual void OnCreated(T item)
        {
            item.gameObject.SetActive(false);
        }

        protected virtual void OnBeforeDestroy(T item)
        {
        }

        protected virtual void OnSpawned(T item)
        {
            item.gameObject.SetActive(true);
        }

        protected virtual void OnDespawned(T item)
        {
            item.gameObject.SetActive(false);

            // When OriginalParent is null, this moves the item to the scene root, unlike
            // CreateNewItem, which falls back to the prefab's parent.
            if (item.transform.parent != OriginalParent)
            {
                item.transform.SetParent(OriginalParent, false);
            }
        }
    }
}
