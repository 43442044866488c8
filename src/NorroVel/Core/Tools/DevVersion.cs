/*
 * Holds a build version string that is fetched lazily through GetBuildNumber, with label text and
 * a GUI style kept alongside it on this MonoBehaviour.
 */
using System;
using NorroVel.Screen;
using NorroVel.Tools;
using UnityEngine;
using VContainer;

namespace NorroVel.Core.Tools
{
    public class DevVersion : MonoBehaviour
    {
        private string _version;
        private string _labelText;
        private GUIStyle _labelStyle;

        private string Version
        {
            get
            {
                // Only a non-empty value counts as cached, so a null or empty result is requested
                // from GetBuildNumber again on the next read.
                if (!string.IsNullOrEmpty(_version))
                {
                    return _version;
                }

                return _version = GetBuildNumber();
            }
        }

        [RuntimeInitializeOnLoadMethod]
        private static void OnRuntimeInitialized()
        {
        }

        private static string GetBuildNumber()
        {
            return "";
        }
    }
}
