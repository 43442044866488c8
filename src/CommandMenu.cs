/*
 * Empty Unity component that holds no data and runs no logic.
 */
using UnityEngine;

public class CommandMenu : MonoBehaviour
{
}
