/*
 * Server-side mover that drives a kinematic Rigidbody along a route built from Transform
 * waypoints. Awake expands the waypoints once into cached positions about _terrainSampleDistance
 * apart on the XZ plane, each one optionally snapped to terrain height, with at most 256 in total.
 * Each server fixed step moves toward the current cached position at _speed. Within
 * _pointReachDistance it moves on to the next position, wrapping around when looping and disabling
 * itself otherwise. Moving a waypoint after Awake does not change the route; gizmos draw the route
 * in the scene view.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Script.Environment
{
    [ExecuteAlways]
    [RequireComponent(typeof(Rigidbody))]
    public sealed class TornadoPathMover : ServerAuthoritativeWorldMover
    {
        /// <summary>
        /// Hard cap on cached route positions; once it is reached, the rest of the route is
        /// dropped, including the closing point.
        /// </summary>
        private const int MaxCachedPathPositions = 256;

        [SerializeField, Min(0f)] private float _speed = 3f;
        [SerializeField] private bool _loop = true;
        /// <summary>
        /// Compared squared: the default 0.05 becomes 0.0025.
        /// </summary>
        [SerializeField, Min(0f)] private float _pointReachDistance = 0.05f;
        [SerializeField] private bool _followTerrain = true;
        [SerializeField, Min(0.25f)] private float _terrainSampleDistance = 2f;
        [SerializeField] private Transform[] _pathPoints;
        [SerializeField] private Terrain _terrain;
        [SerializeField] private float _terrainHeightOffset = 0f;
        [SerializeField] private Color _pathColor = new(1f, 0.55f, 0.1f, 0.9f);

        private int _currentPoint;
        private Vector3[] _cachedPathPositions;
        private Rigidbody _rigidbody;

        private void Awake()
        {
            _rigidbody = GetComponent<Rigidbody>();
            // Kinematic with no gravity, so the body moves only through MovePosition.
            _rigidbody.isKinematic = true;
            _rigidbody.useGravity = false;
            _rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            CachePathPositions();
        }

        protected override void SimulateAuthoritativeMovement(float deltaTime)
        {
            if (!TryGetCurrentPoint(out var destination))
            {
                return;
            }

            // At speed 3 with a fixed delta of 0.02, each step moves at most 0.06 units.
            var nextPosition = Vector3.MoveTowards(transform.position, destination, _speed * deltaTime);
            _rigidbody.MovePosition(nextPosition);

            // Checks nextPosition rather than transform.position, because MovePosition takes
            // effect during the physics step.
            if ((nextPosition - destination).sqrMagnitude > _pointReachDistance * _pointReachDistance)
            {
                return;
            }

            _currentPoint++;
            if (_currentPoint >= _cachedPathPositions.Length)
            {
                if (_loop)
                {
                    _currentPoint = 0;
                }
                else
                {
                    // Disabling stops Update and FixedUpdate, makes IsMovementActive false, and
                    // runs the base OnDisable, which clears the client buffer.
                    enabled = false;
                }
            }
        }

        private void CachePathPositions()
        {
            if (_pathPoints == null || _pathPoints.Length == 0)
            {
                _cachedPathPositions = null;
                return;
            }

            // Estimates capacity at eight samples per waypoint, never more than the cap.
            var positions = new List<Vector3>(Mathf.Min(MaxCachedPathPositions, _pathPoints.Length * 8));
            // A looping route also samples the closing segment from the last waypoint back to the
            // first; an open route stops at the last waypoint.
            var pointCount = _loop ? _pathPoints.Length : _pathPoints.Length - 1;

            for (var i = 0; i < pointCount; i++)
            {
                var from = GetPathPointPosition(i);
                var to = GetPathPointPosition((i + 1) % _pathPoints.Length);
                // Only horizontal distance counts, so a steep climb gets no extra samples.
                var segmentDistance = Vector2.Distance(new Vector2(from.x, from.z), new Vector2(to.x, to.z));
                // A 10-unit segment with 2-unit sampling gives 5 samples at t = 0, 0.2, …, 0.8;
                // the end point is added by the next segment or by the final add.
                var segments = Mathf.Max(1, Mathf.CeilToInt(segmentDistance / Mathf.Max(0.25f, _terrainSampleDistance)));

                for (var segment = 0; segment < segments; segment++)
                {
                    if (positions.Count >= MaxCachedPathPositions)
                    {
                        break;
                    }

                    var position = Vector3.Lerp(from, to, segment / (float)segments);
                    positions.Add(SampleTerrainHeight(position));
                }

                if (positions.Count >= MaxCachedPathPositions)
                {
                    break;
                }
            }

            // For a loop, the final point is the first waypoint again, which closes the ring.
            var finalPointIndex = _loop ? 0 : _pathPoints.Length - 1;
            if (positions.Count < MaxCachedPathPositions)
            {
                positions.Add(SampleTerrainHeight(GetPathPointPosition(finalPointIndex)));
            }
            _cachedPathPositions = positions.ToArray();
        }

        private Vector3 GetPathPointPosition(int index)
        {
            // A missing waypoint falls back to the mover's own current position.
            return _pathPoints[index] != null
                ? _pathPoints[index].position
                : transform.position;
        }

        private Vector3 SampleTerrainHeight(Vector3 pointPosition)
        {
            if (_followTerrain && _terrain != null)
            {
                // Terrain.SampleHeight returns a height relative to the terrain's origin, so the
                // terrain's world Y and the offset are added.
                pointPosition.y = _terrain.SampleHeight(pointPosition) + _terrain.transform.position.y + _terrainHeightOffset;
            }

            return pointPosition;
        }

        private bool TryGetCurrentPoint(out Vector3 pointPosition)
        {
            pointPosition = default;

            if (_cachedPathPositions == null || _cachedPathPositions.Length == 0)
            {
                return false;
            }

            // Wraps an index that has run past the end back to the start.
            if (_currentPoint >= _cachedPathPositions.Length)
            {
                _currentPoint = 0;
            }

            pointPosition = _cachedPathPositions[_currentPoint];
            return true;
        }

        private void OnDrawGizmos()
        {
            if (_pathPoints == null || _pathPoints.Length == 0)
            {
                return;
            }

            Gizmos.color = _pathColor;

            for (var i = 0; i < _pathPoints.Length; i++)
            {
                if (TryGetPathPosition(i, out var current))
                {
                    Gizmos.DrawSphere(current, 0.2f);

                    if (i != 0 && TryGetPathPosition(i - 1, out var previous))
                    {
                        Gizmos.DrawLine(previous, current);
                    }
                }
            }

            if (_loop && _pathPoints.Length > 1 &&
                TryGetPathPosition(0, out var firstPosition) &&
                TryGetPathPosition(_pathPoints.Length - 1, out var lastPosition))
            {
                Gizmos.DrawLine(lastPosition, firstPosition);
            }
        }

        private bool TryGetPathPosition(int index, out Vector3 position)
        {
            // While playing, it draws cached route positions by the same index; in edit mode, or
            // past the cache, it uses the waypoint transforms.
            if (Application.isPlaying &&
                _cachedPathPositions != null &&
                index < _cachedPathPositions.Length)
            {
                position = _cachedPathPositions[index];
                return true;
            }

            var point = _pathPoints[index];
            position = point != null ? point.position : default;
            return point != null;
        }
    }
}
