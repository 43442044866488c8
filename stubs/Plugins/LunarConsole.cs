// Stand-in for the Lunar Mobile Console plugin: the in-game log console is not rebuilt; the
// component exists so scenes can hold it, and its open/close events are never raised here.
using System;
using UnityEngine;

namespace LunarConsolePlugin
{
    public class LunarConsole : MonoBehaviour
    {
        public static event Action onConsoleOpened;
        public static event Action onConsoleClosed;
    }
}
