/*
 * A shop item cell for crafting lists that shows either a plain count or "current/needed"
 * progress, attaches a cursor hint whose popup is filled with this cell's item, and gives each
 * cell its own copy of the icon material so a per-cell `_BW_Threshold` value can follow that
 * progress. Initialized must run before the two-argument SetCount or UpdateCount, because those
 * write to the material copy that Initialized creates.
 */
using System;
using Assets.Script.UI.Popups;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Craft
{
    public class CraftItem : ShopItem
    {
        [SerializeField] private TMP_Text countText;
        [SerializeField] private Material material;
        private int _count;
        CursorHintTrigger _cursorHint;
        Material _iconMaterial;

        private void InitializeCursorHint(PopupHint window)
        {
            window.Initialized(_item);
        }


        /// <summary>
        /// `new` hides the base method instead of overriding it, so a call made through a ShopItem
        /// reference runs only the base setup and skips the hint binding and the material copy.
        /// </summary>
        public new void Initialized(Menu.Item item, Action<Menu.Item> onClick = null)
        {
            base.Initialized(item, onClick);
            // The hint component is reused when a cell is initialized again, so repeated calls
            // never stack extra triggers on the same object.
            if (_cursorHint == null)
                _cursorHint = gameObject.AddComponent<CursorHintTrigger>();
            _cursorHint.Bind(WindowsManager, InitializeCursorHint);

            if (material != null)
            {
                // A per-cell copy keeps one cell's threshold from changing every other icon that
                // shares the serialized material asset.
                _iconMaterial = new Material(material);
                texture.material = _iconMaterial;
            }
        }

        private void SetDelayForSkill(float delay)
        {
            if (material != null)
                _iconMaterial.SetFloat("_BW_Threshold", delay);
        }

        protected override void OnClickShopItem()
        {
            _onClick?.Invoke(_item);
        }

        public void SetCount(int count)
        {
            _count = count;
            if (countText)
            {
                countText.fontSize = 22;
                countText.text = _count.ToString();
            }
        }

        public void SetCount(int count, int current)
        {
            _count = count;
            if (countText)
            {
                countText.fontSize = 22;
                countText.text = current + "/" + _count;
                // The threshold is the share of the requirement owned, e.g. current 3 of count 4
                // gives 0.75.
                SetDelayForSkill(current / (float)_count);
            }
        }

        /// <summary>
        /// Reuses the total stored by the last SetCount, so SetCount must have been called first.
        /// </summary>
        public void UpdateCount(int current)
        {
            if (countText)
            {
                countText.fontSize = 22;
                countText.text = current + "/" + _count;
                SetDelayForSkill(current / (float)_count);
            }
        }
    }
}
