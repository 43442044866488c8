/*
 * Sits on a canvas-level object. When Unity reports that its RectTransform's dimensions changed,
 * it applies every registered banner area again, then every safe area, then raises
 * OnDimensionsChanged. Banner and safe-area components register themselves in their Start and
 * unregister in OnDestroy.
 */
using System;
using System.Collections.Generic;
using NorroVel.Screen.BannerArea;
using NorroVel.Screen.SafeArea;
using UnityEngine;

namespace NorroVel.Screen
{
    public class CanvasListener : MonoBehaviour
    {
        /// <summary>
        /// These are plain lists: adding the same component twice makes it update twice, and Remove
        /// drops only the first match.
        /// </summary>
        private List<ABannerArea> _aBannerAreas = new List<ABannerArea>();
        private List<ASafeArea> _aSafeAreas = new List<ASafeArea>();
        
        public event Action OnDimensionsChanged;
        
        private void OnRectTransformDimensionsChange()
        {
            foreach (var aBannerArea in _aBannerAreas)
            {
                aBannerArea.UpdateBannerArea();
            }
            
            foreach (var aSafeArea in _aSafeAreas)
            {
                aSafeArea.UpdateSafeArea();
            }
            
            // Raised only after all registered areas have been applied again, so listeners see the
            // updated layouts.
            OnDimensionsChanged?.Invoke();
        }

        public void Add(ABannerArea item)
        {
            _aBannerAreas.Add(item);
        }
        
        public void Add(ASafeArea item)
        {
            _aSafeAreas.Add(item);
        }
        
        public void Remove(ABannerArea item)
        {
            _aBannerAreas.Remove(item);
        }

        public void Remove(ASafeArea item)
        {
            _aSafeAreas.Remove(item);
        }
    }
}
