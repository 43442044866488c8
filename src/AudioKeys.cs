/*
 * Declares an otherwise empty MonoBehaviour that holds a nested enum of eleven sound clip keys.
 */
using UnityEngine;

public class AudioKeys : MonoBehaviour {
    public enum SoundClip
    {
        Tap,
        Toggle_Off,
        Toggle_On,
        Bottom_Tabs,
        Top_Tabs,
        Win,
        BoosterOn,
        BoosterOff,
        BoosterBomb,
        BoosterLasso,
        Right,
    }
    
}
