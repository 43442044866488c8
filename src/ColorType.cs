/*
 * Serializable holder for one Color value.
 */
using UnityEngine;

[System.Serializable]
public class ColorType
{
    public Color Color;
}
