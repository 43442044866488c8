/*
 * Shows its GameObject only when Screen.IsTablet reports false.
 */
using NorroVel.Screen;
using UnityEngine;

namespace NorroVel.Tools
{
    public class PhoneVisible : MonoBehaviour
    {
        private void Awake()
        {
            gameObject.SetActive(!Screen.Screen.IsTablet());
        }
    }
}
