/*
 * Declares inspector-set fields for a ray effect (an item prefab, a root and an item count) plus
 * an item list and an angle, with no behavior.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorroVel.Tools
{
    public class EffectRay : MonoBehaviour
    {
        [SerializeField] private GameObject _itemRay;
        [SerializeField] private Transform _root;
        [SerializeField] private int _countItems;
        private List<GameObject> _items = new List<GameObject>();

        private float _angle;
    }
}
