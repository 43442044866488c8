/*
 * Empty Unity component; it adds no data or behavior to its GameObject.
 */
using UnityEngine;

public class BottomBar : MonoBehaviour
{
}
