/*
 * Looks up windows by name and type, first in an inspector list and then in additional configs,
 * and caches each hit in memory under the name requested. AddWindow and AddConfig extend both
 * sources at runtime without adding duplicate entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorroVel.Windows
{
    /// <summary>
    /// A serializable inspector entry that pairs a layer value with a Canvas and a minimum sorting
    /// order.
    /// </summary>
    [Serializable]
    public class WindowLayerConfig
    {
        public WindowLayersEnum WindowLayer;
        public Canvas Canvas;
        public int MinSortingOrder;
    }
    
    [CreateAssetMenu(fileName = "WindowsConfig", menuName = "3rdNorroVel/Modules/WindowsConfig", order = 0)]
    public class WindowsConfig : ScriptableObject
    {
        [SerializeField] List<BaseWindow> _windows = new List<BaseWindow>();
        [SerializeField] List<AdditionalWindowsConfig> _additionalWindowsConfigs = new List<AdditionalWindowsConfig>();
        
        private readonly Dictionary<string, BaseWindow> _windowsById = new Dictionary<string, BaseWindow>();

        public T GetWindow<T>(string windowName) where T : BaseWindow
        {
            if (_windowsById.TryGetValue(windowName, out var cached))
            {
                if (cached is T cachedTyped)
                    return cachedTyped;

                // A cached window of a different type is evicted, so the name is looked up again
                // and the Add calls below cannot hit an existing key.
                _windowsById.Remove(windowName);
            }

            for (int i = 0; i < _windows.Count; i++)
            {
                // Matching is by type alone: the first T in the list wins and is cached under
                // windowName.
                if (_windows[i] is T typed)
                {
                    _windowsById.Add(windowName, _windows[i]);
                    return typed;
                }
            }

            for (int i = 0; i < _additionalWindowsConfigs.Count; i++)
            {
                var window = _additionalWindowsConfigs[i].GetWindow<T>(windowName);
                if (window != null)
                {
                    _windowsById.Add(windowName, window);
                    return window;
                }
            }

            return null;
        }

        public void AddWindow(string windowName, BaseWindow window)
        {
            if (!_windows.Contains(window))
            {
                _windows.Add(window);
            }

            // TryAdd keeps any mapping that already exists for this name instead of replacing it.
            _windowsById.TryAdd(windowName, window);
        }
        
        public void AddConfig(AdditionalWindowsConfig windowsConfig)
        {
            if (!_additionalWindowsConfigs.Contains(windowsConfig))
            {
                _additionalWindowsConfigs.Add(windowsConfig);
            }
        }
    }
}
