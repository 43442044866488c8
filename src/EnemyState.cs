/*
 * Disables the sibling EnemyController at start, then turns it on or off as this object becomes
 * visible or invisible.
 */
using UnityEngine;

public class EnemyState : MonoBehaviour
{
    EnemyController controller;

    void Start()
    {
        controller = GetComponent<EnemyController>();
        controller.enabled = false;
    }

    private void OnBecameInvisible()
    {
        controller.enabled = false;
    }

    private void OnBecameVisible()
    {
        controller.enabled = true;
    }
}
