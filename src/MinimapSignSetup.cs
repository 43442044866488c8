using UnityEngine;

/// <summary>
/// Marks a renderer as a minimap sign: an icon drawn for MinimapCamera above an object. Marked
/// renderers stay on while VisibleController turns the rest of an off-camera object off.
/// </summary>
[DisallowMultipleComponent]
public class MinimapSignSetup : MonoBehaviour
{
}
