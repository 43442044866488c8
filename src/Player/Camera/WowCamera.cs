/*
 * Orbits a static shared target with a third-person camera. A first-button drag that did not start
 * over UI turns yaw x and pitch y, the scroll wheel sets distance, and LateUpdate eases the camera
 * to a spot behind the target's head. A sphere cast from the head shortens that distance when
 * something blocks it. On a throttled timer, a ray and small overlap checks find
 * CameraOcclusionObject parts between head and camera, hide them once, and show them again when
 * clear. Static members hold the target and the live instance, so SetHeroLink, SnapToTarget and
 * WaitUntilSettledOnTargetAsync need no reference.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Data;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Player.Camera
{
    public class WowCamera : MonoBehaviour
    {
        /// <summary>
        /// Yaw in degrees, changed by horizontal drags; y below is the pitch, and the orbit
        /// rotation is Euler(y, x, 0).
        /// </summary>
        [SerializeField] private float x  = 45f;
        [SerializeField] private float swipeSensitivity  = 1f;
        
        /// <summary>
        /// Static so the hero can be linked without a reference to the camera; every WowCamera
        /// shares it.
        /// </summary>
        private static Transform _target;
        /// <summary>
        /// Set to the last WowCamera to wake; OnDestroy clears it only if it still points at that
        /// camera.
        /// </summary>
        private static WowCamera _instance;
        /// <summary>
        /// Compared squared in IsSettledOnTarget, so being within 0.35 units of the computed spot
        /// counts as settled.
        /// </summary>
        private const float SettledPositionDistance = 0.35f;
        private const float MOUSE_DRAG_THRESHOLD = 15f;
        private const int IGNORE_PLAYER_CLICK_LAYER_MASK = 1 << 12;
        
        [Header("Rotation Settings")]
        
        [SerializeField] private float y;
        private const float Damping = 3f;
        
        private const float RotationDamping = 5f;

        /// <summary>
        /// Manual limits bound the scroll-wheel distance. The auto values bound the distance after
        /// an obstruction hit, with autoFadeDistance as the floor when the blocker is a
        /// CameraOcclusionObject that gets hidden instead.
        /// </summary>
        [Header("Zoom Settings")] 
        public float manualMinDistance = 5f;
        public float manualMaxDistance = 10f;
        public float autoFadeDistance = 5f;
        public float autoMinDistance = 1f;
        public float autoMaxDistance = 15f;
        public float zoomDampening = 5f;

        public int zoomRate = 40;
        private float _manualDesiredDistance;

        [Header("Rotation Speed")]
        public float ySpeed = 120.0f;
        public float xSpeed = 250.0f;
        public int yMaxLimit = 80;
        public int yMinLimit = -80;

        [Header("Target Settings")]
        public float targetHeight = 1.7f;
        public LayerMask occlusionMask = -517;
        /// <summary>
        /// Seconds of unscaled time between occlusion refreshes, roughly 30 refreshes a second at
        /// most, whatever the frame rate.
        /// </summary>
        [SerializeField] private float occlusionRefreshInterval = 0.033f;
        private float _actualDistance;
        private float _currentDistance;
        private float _nextOcclusionRefreshTime;
        private bool _wasPointerOverUIOnTouchBegan;

        public static bool IsDraggingCamera { get; private set; }
        private Vector3 _lastMousePosition;
        private Vector3 _mousePressPosition;

        /// <summary>
        /// currentOccluded is rebuilt on each refresh, and everOccluded holds objects already
        /// hidden so Hide runs once per object. toRemove buffers removals because a HashSet cannot
        /// change while it is enumerated.
        /// </summary>
        private readonly List<CameraOcclusionObject> currentOccluded = new List<CameraOcclusionObject>();
        private readonly HashSet<CameraOcclusionObject> everOccluded = new HashSet<CameraOcclusionObject>();
        private readonly List<CameraOcclusionObject> toRemove = new List<CameraOcclusionObject>();
        /// <summary>
        /// Static cache from collider to its occlusion object, storing null for colliders without
        /// one so GetComponentInParent runs once per collider.
        /// </summary>
        private static readonly Dictionary<Collider, CameraOcclusionObject> ColliderToOccObj = new Dictionary<Collider, CameraOcclusionObject>();
        /// <summary>
        /// Fixed buffers for the NonAlloc queries; beyond 20 ray hits or 8 overlaps, extra
        /// colliders go unseen.
        /// </summary>
        private static readonly RaycastHit[] occlusionHits = new RaycastHit[20];
        private static readonly Collider[] overlapBuffer = new Collider[8];
        
        public static void SetHeroLink(GameObject hero)
        {
            // A null hero clears the target, which makes LateUpdate return early.
            _target = hero != null ? hero.transform : null;
            _instance?.SnapToCurrentTarget();
        }

        public static void SnapToTarget()
        {
            _instance?.SnapToCurrentTarget();
        }

        public static async UniTask WaitUntilSettledOnTargetAsync(System.Threading.CancellationToken cancellationToken)
        {
            // Waits first for both a camera and a target, then until the camera is near its spot.
            // It also returns if either disappears, so completion does not prove the camera
            // settled.
            await UniTask.WaitUntil(
                () => _instance != null && _target != null,
                PlayerLoopTiming.Update,
                cancellationToken);

            await UniTask.WaitUntil(
                () => _instance == null || _target == null || _instance.IsSettledOnTarget(),
                PlayerLoopTiming.Update,
                cancellationToken);
        }

        private void Awake()
        {
            _instance = this;
            // The IGNORE_PLAYER_CLICK_LAYER_MASK layer is always added, whatever the inspector
            // mask holds.
            occlusionMask |= IGNORE_PLAYER_CLICK_LAYER_MASK;
        }

        private void Start()
        {
            AppData.OnChangeSettings += () =>
            {
                swipeSensitivity = AppData.SensitivitySlider/10;
            };
            swipeSensitivity = AppData.SensitivitySlider / 10;
            // Starts at the farthest manual distance: 10 with the defaults of 5 and 10.
            _manualDesiredDistance = Mathf.Clamp(manualMaxDistance, manualMinDistance, manualMaxDistance);
            _currentDistance = _manualDesiredDistance;
            _actualDistance = _manualDesiredDistance;
            SnapToCurrentTarget();
            // Keeps physics from turning a camera that carries a Rigidbody.
            if (TryGetComponent(out Rigidbody rb)) rb.freezeRotation = true;
        }

        private void LateUpdate()
        {
            if (_target == null) return;

            // Input is read before placement so this frame's drag is applied; running in
            // LateUpdate lets the target finish its own Update movement first.
            HandleInput();
            ApplyRotationAndZoom();
            
            // Cleared whenever the button is up, even if the release frame was missed.
            if(!Input.GetMouseButton(0))
                IsDraggingCamera = false;
        }

        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
            
            if (_target != null && _target.gameObject == null)
                _target = null;
        }
        
        private void HandleInput()
        {
            // Mobile
            if (Input.GetMouseButtonDown(0))
            {
                // Recorded once per press, so a press that starts on UI never rotates the camera,
                // even when dragged off it.
                _wasPointerOverUIOnTouchBegan = EventSystem.current.IsPointerOverGameObject();
                IsDraggingCamera = false;
                _lastMousePosition = Input.mousePosition;
                _mousePressPosition = Input.mousePosition;
            }

            // Обрабатываем вращение, если касание началось не по UI
            if (Input.GetMouseButton(0) && !_wasPointerOverUIOnTouchBegan)
            {
                _lastMousePosition = Input.mousePosition;
                // IsDraggingCamera flips only after 15 pixels from the press point (225 against
                // sqrMagnitude), but yaw and pitch follow the axes from the first frame. For
                // example, a Mouse X of 1 at xSpeed 250 turns the yaw by 5 degrees.
                if (!IsDraggingCamera && (Input.mousePosition - _mousePressPosition).sqrMagnitude > MOUSE_DRAG_THRESHOLD * MOUSE_DRAG_THRESHOLD)
                {
                    IsDraggingCamera = true;
                }

                // Вращение камеры от горизонтального движения
                x += Input.GetAxis("Mouse X") * xSpeed * 0.02f;
            
                // Наклон камеры от вертикального движения
                y -= Input.GetAxis("Mouse Y") * ySpeed * 0.02f;
            }

            if (Input.GetMouseButtonUp(0))
            {
                _wasPointerOverUIOnTouchBegan = false;
                IsDraggingCamera = false;
            }
        }

        private void ApplyRotationAndZoom()
        {
            y = ClampAngle(y, yMinLimit, yMaxLimit);
            Quaternion rotation = Quaternion.Euler(y, x, 0);

            // Zoom
            HandleManualZoom();
            
            Vector3 targetCenter = _target.position + new Vector3(0, targetHeight, 0);
            // Equals the head point minus rotation·forward·distance: the spot
            // _manualDesiredDistance back along the view from targetHeight above the target's
            // pivot.
            Vector3 desiredPosition = _target.position - (rotation * Vector3.forward * _manualDesiredDistance + new Vector3(0, -targetHeight, 0));

            // Occlusion Handling
            Vector3 directionToCamera = desiredPosition - targetCenter;
            float sphereRadius = 0.5f;

            _actualDistance = _manualDesiredDistance;
            // Only the first hit is checked, and if it lies on layer 5, 9 or 2 the distance is not
            // shortened.
            if (Physics.SphereCast(
                targetCenter,
                sphereRadius,
                directionToCamera.normalized,
                out RaycastHit hit,
                directionToCamera.magnitude,
                this.occlusionMask,
                    QueryTriggerInteraction.Ignore
                )
                // Ignore a few layers
                && hit.collider.gameObject.layer != 5
                && hit.collider.gameObject.layer != 9
                && hit.collider.gameObject.layer != 2
            )
            {
                // Keeps 0.2 units in front of the hit. Example: a wall at 3.2 gives 3.0, clamped
                // to [1, 15] it stays 3, and since that is below the wanted 10 the camera closes
                // to 3. If the hit is a CameraOcclusionObject the floor is autoFadeDistance, so
                // the distance stays at 5 and the object is hidden instead.
                float hitDistance = hit.distance - 0.2f;
                
                CameraOcclusionObject occObj = GetCachedOccObj(hit.collider);
                 
                if (occObj != null)
                { 
                    hitDistance = Mathf.Clamp(hitDistance, autoFadeDistance, autoMaxDistance);
                }
                else
                {
                    hitDistance = Mathf.Clamp(hitDistance, autoMinDistance, autoMaxDistance); 
                }

                if (hitDistance < _actualDistance)
                    _actualDistance = hitDistance;
            }

            // Two easings in a row: the distance moves toward _actualDistance at zoomDampening,
            // then the position moves toward the result at Damping.
            _currentDistance = Mathf.Lerp(_currentDistance, _actualDistance, Time.deltaTime * zoomDampening);
            Vector3 finalPosition = _target.position - (rotation * Vector3.forward * _currentDistance + new Vector3(0, -targetHeight, 0));
            
            // Apply to camera
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * RotationDamping);
            transform.position = Vector3.Lerp(transform.position, finalPosition, Time.deltaTime * Damping);
            // Uses unscaled time, so occlusion keeps refreshing while the game is paused.
            if (Time.unscaledTime >= _nextOcclusionRefreshTime)
            {
                _nextOcclusionRefreshTime = Time.unscaledTime + occlusionRefreshInterval;
                UpdateOcclusionObjects(targetCenter);
            }
        }

        private void SnapToCurrentTarget()
        {
            if (_target == null)
                return;

            y = ClampAngle(y, yMinLimit, yMaxLimit);
            Quaternion rotation = Quaternion.Euler(y, x, 0);
            // Before Start sets _currentDistance it is 0, so the initial manual distance is used;
            // the camera is placed at once with no easing.
            float currentDistance = _currentDistance > 0f ? _currentDistance : Mathf.Clamp(manualMaxDistance, manualMinDistance, manualMaxDistance);
            Vector3 finalPosition = _target.position - (rotation * Vector3.forward * currentDistance + new Vector3(0, -targetHeight, 0));
            transform.SetPositionAndRotation(finalPosition, rotation);
        }

        private bool IsSettledOnTarget()
        {
            if (_target == null)
                return false;

            Quaternion rotation = Quaternion.Euler(ClampAngle(y, yMinLimit, yMaxLimit), x, 0);
            // Uses _currentDistance rather than the desired distance, so a camera pulled in by an
            // obstruction counts as settled once it reaches the eased spot.
            Vector3 finalPosition = _target.position - (rotation * Vector3.forward * _currentDistance + new Vector3(0, -targetHeight, 0));
            return (transform.position - finalPosition).sqrMagnitude <= SettledPositionDistance * SettledPositionDistance;
        }

        private void HandleManualZoom()
        {
            // The step scales with the current distance, so zoom feels proportional. A scroll of
            // 0.1 with deltaTime 0.016, zoomRate 40 and distance 10 moves 0.64 units closer.
            _manualDesiredDistance -= Input.GetAxis("Mouse ScrollWheel") * Time.deltaTime * zoomRate * Mathf.Abs(_manualDesiredDistance);
            _manualDesiredDistance = Mathf.Clamp(_manualDesiredDistance, manualMinDistance, manualMaxDistance);
        }
        
        public static CameraOcclusionObject GetCachedOccObj(Collider col) {
            if (!ColliderToOccObj.TryGetValue(col, out CameraOcclusionObject occObj))
            {
                CameraOcclusionObject found = col.GetComponentInParent<CameraOcclusionObject>();
                // A parent CameraOcclusionObject counts only if it reports using this collider;
                // otherwise null is cached.
                occObj = found != null && found.UsesOcclusionCollider(col) ? found : null;
                ColliderToOccObj[col] = occObj;
            }

            return occObj;
        }

        private bool IsCameraInside(Collider col)
        {
            return col != null && col.bounds.Contains(transform.position);
        }
        
        
        private void UpdateOcclusionObjects(Vector3 targetPos)
        {
            currentOccluded.Clear();
            
            Vector3 direction; 
            Vector3 triggerPoint = targetPos;
            float distance;
            
            direction = (transform.position - targetPos).normalized;
            distance = Vector3.Distance(transform.position, targetPos);
            
            
            // Ray from the head toward the camera; hits come back unsorted, and each
            // CameraOcclusionObject on the path is added once.
            var hitCount = Physics.RaycastNonAlloc(
                triggerPoint,
                direction,
                occlusionHits,
                distance,
                occlusionMask,
                QueryTriggerInteraction.Ignore);

            for (int i = 0; i < hitCount; i++)
            {
                CameraOcclusionObject occObj = GetCachedOccObj(occlusionHits[i].collider);
                if (occObj != null && !currentOccluded.Contains(occObj))
                {
                    currentOccluded.Add(occObj);
                }
            }
            
            // A 0.05 sphere at the head gathers nearby colliders. ClosestPoint returns the point
            // itself when it lies inside, so the distance test keeps only colliders that contain
            // or touch the head.
            var hitCountTemp = Physics.OverlapSphereNonAlloc(
                triggerPoint,
                0.05f,
                overlapBuffer,
                occlusionMask,
                QueryTriggerInteraction.Ignore);

            for (int i = 0; i < hitCountTemp; i++)
            {
                Collider col = overlapBuffer[i];
                if (col == null)
                    continue;
                if (Vector3.Distance(col.ClosestPoint(triggerPoint), triggerPoint) < 0.001f) {
                    var occObj = GetCachedOccObj(col);
                    if (occObj != null && !currentOccluded.Contains(occObj)) {
                        currentOccluded.Add(occObj);
                    }
                }
            }

            // Same containment test at the camera's position.
            hitCountTemp = Physics.OverlapSphereNonAlloc(
                transform.position,
                0.05f,
                overlapBuffer,
                occlusionMask,
                QueryTriggerInteraction.Ignore);

            for (int i = 0; i < hitCountTemp; i++)
            {
                Collider col = overlapBuffer[i];
                if (col == null)
                    continue;
                if (Vector3.Distance(col.ClosestPoint(transform.position), transform.position) < 0.001f) {
                    var occObj = GetCachedOccObj(col);
                    if (occObj != null && !currentOccluded.Contains(occObj)) {
                        currentOccluded.Add(occObj);
                    }
                }
            }
            
            foreach (var obj in currentOccluded)
            {
                // Add returns true only for objects not yet hidden, so Hide is called once until
                // the object is shown again.
                if (everOccluded.Add(obj))
                {
                    obj.Hide();
                }
            }
            
            toRemove.Clear();

            foreach (var obj in everOccluded)
            {
                // Destroyed objects are dropped without a Show call.
                if (obj == null)
                {
                    toRemove.Add(obj);
                    continue;
                }

                // An object stays hidden while the ray still hits it or while the camera or head
                // is inside its cached collider. Only when none of the three holds is it shown and
                // forgotten.
                bool stillHit = currentOccluded.Contains(obj);
                bool cameraInside = obj.CachedCollider != null &&
                                    Vector3.Distance(obj.CachedCollider.ClosestPoint(transform.position), transform.position) < 0.001f;
                bool triggerInside = obj.CachedCollider != null &&
                                     Vector3.Distance(obj.CachedCollider.ClosestPoint(targetPos), targetPos) < 0.001f;

                // если больше ни рейкаст, ни находимся внутри объекта — возвращаем
                if (!stillHit && !cameraInside && !triggerInside)
                {
                    obj.Show();
                    toRemove.Add(obj);
                }
                    
            }

            foreach (var rem in toRemove)
            {
                everOccluded.Remove(rem);
            }
        }

        private static float ClampAngle(float angle, float min, float max)
        {
            // Wraps once by 360 before clamping, so -370 becomes -10 and 400 becomes 40, and both
            // are then limited to [min, max].
            if (angle < -360f)
                angle += 360f;
            if (angle > 360f)
                angle -= 360f;
            return Mathf.Clamp(angle, min, max);
        }
    }
}
