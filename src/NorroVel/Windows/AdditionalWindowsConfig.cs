/*
 * Holds an inspector-filled list of windows that WindowsConfig searches after its own list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorroVel.Windows
{
    [CreateAssetMenu(fileName = "AdditionalWindowsConfig", menuName = "3rdNorroVel/Modules/AdditionalWindowsConfig")]
    public class AdditionalWindowsConfig : ScriptableObject
    {
        [SerializeField] List<BaseWindow> _windows = new List<BaseWindow>();
        /// <summary>
        /// Matches by type only: returns the first entry assignable to T, whatever windowName is,
        /// or null if there is none.
        /// </summary>
        public T GetWindow<T>(string windowName) where T : BaseWindow
        {
            for (int i = 0; i < _windows.Count; i++)
                if (_windows[i] is T tWindow)
                    return tWindow;
            return null;
        }
    }
}
