using UnityEngine;

namespace NorroVel.Analytics
{
    /// <summary>
    /// Asset holding a single key string.
    /// </summary>
    [CreateAssetMenu(fileName = "QonversionKeys", menuName = "3rdNorroVel/Modules/QonversionKeys", order = 0)]

    public class QonversionKeys : ScriptableObject
    {
        public string Key;
    }
}
