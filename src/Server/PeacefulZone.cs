/*
 * Marks trigger volumes as peaceful zones and, on the server, tells each hero when it enters or
 * leaves one. A hero can have several colliders inside one zone, so each zone counts them per
 * hero. It reports entry only on the first collider and exit only on the last. A static list of
 * enabled zones backs the position test and lets a hero be dropped from every zone's counts at
 * once.
 */
using System.Collections.Generic;
using PurrNet;
using UnityEngine;

namespace Server
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider))]
    public sealed class PeacefulZone : MonoBehaviour
    {
        private const int IGNORE_PLAYER_CLICK_LAYER = 12;

        private static readonly List<PeacefulZone> ActiveZones = new List<PeacefulZone>();

        [SerializeField] private Collider _zoneCollider;
        private readonly Dictionary<HeroIdentity, int> _heroColliderCounts = new Dictionary<HeroIdentity, int>();

        private void Awake()
        {
            CacheCollider();
            gameObject.layer = IGNORE_PLAYER_CLICK_LAYER;
        }

        private void OnEnable()
        {
            CacheCollider();
            if (!ActiveZones.Contains(this))
                ActiveZones.Add(this);
        }

        private void OnDisable()
        {
            // Each hero still inside is told it left before the counts are cleared, so none stays
            // marked as a member of a disabled zone.
            foreach (var item in _heroColliderCounts)
                item.Key?.SetPeacefulZoneMembership(this, false);

            _heroColliderCounts.Clear();
            ActiveZones.Remove(this);
        }

        private void OnTriggerEnter(Collider other)
        {
            // Counting runs only on the server; on clients these callbacks change nothing.
            if (NetworkManager.main == null || !NetworkManager.main.isServer || other == null)
                return;

            var heroIdentity = other.GetComponentInParent<HeroIdentity>();
            if (heroIdentity == null)
                return;

            if (_heroColliderCounts.TryGetValue(heroIdentity, out var count))
            {
                _heroColliderCounts[heroIdentity] = count + 1;
                return;
            }

            _heroColliderCounts.Add(heroIdentity, 1);
            heroIdentity.SetPeacefulZoneMembership(this, true);
        }

        private void OnTriggerExit(Collider other)
        {
            if (NetworkManager.main == null || !NetworkManager.main.isServer || other == null)
                return;

            var heroIdentity = other.GetComponentInParent<HeroIdentity>();
            if (heroIdentity == null || !_heroColliderCounts.TryGetValue(heroIdentity, out var count))
                return;

            // For example, colliders A and B enter, giving counts 1 then 2, and membership is set
            // only at 1. When A exits the count drops to 1, and B's exit then removes the hero and
            // clears membership.
            if (count > 1)
            {
                _heroColliderCounts[heroIdentity] = count - 1;
                return;
            }

            _heroColliderCounts.Remove(heroIdentity);
            heroIdentity.SetPeacefulZoneMembership(this, false);
        }

        internal static void ForgetHero(HeroIdentity heroIdentity)
        {
            if (heroIdentity == null)
                return;

            // This only removes count entries; it does not call SetPeacefulZoneMembership.
            for (int i = 0; i < ActiveZones.Count; i++)
                ActiveZones[i]?._heroColliderCounts.Remove(heroIdentity);
        }

        public static bool Contains(Vector3 position)
        {
            for (int i = 0; i < ActiveZones.Count; i++)
            {
                var zone = ActiveZones[i];
                var collider = zone != null ? zone._zoneCollider : null;
                if (collider == null || !collider.enabled || !collider.gameObject.activeInHierarchy)
                    continue;

                // ClosestPoint returns the position itself when the position lies inside the
                // collider, so a squared distance within 0.0001 (0.01 units) counts as inside.
                if ((collider.ClosestPoint(position) - position).sqrMagnitude <= 0.0001f)
                    return true;
            }

            return false;
        }

        private void CacheCollider()
        {
            if (_zoneCollider == null)
                _zoneCollider = GetComponent<Collider>();

            // The collider is forced to be a trigger so that the OnTrigger callbacks above fire.
            if (_zoneCollider != null && !_zoneCollider.isTrigger)
                _zoneCollider.isTrigger = true;
        }
    }
}
