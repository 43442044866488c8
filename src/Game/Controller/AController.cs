/*
 * Base behaviour for game characters: it keeps id, level and name, tints every model renderer with
 * a hit colour for 0.2 seconds when damage lands, spawns floating damage text, and turns the body
 * toward a point on the horizontal plane. Awake must run before SetDefaultColor or the flash can
 * be used, because it builds the renderer and colour arrays those methods index by the same slot
 * as modelMesh. The flash captures the current colours, swaps them for colorTakeDamage, then
 * restores them from a coroutine, and a new hit first ends and undoes any running flash.
 * LockTarget replaces the current target and reports the change to subclasses through
 * OnTargetLockChanged.
 */
using System;
using Client.VContainer;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Server;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Controller
{
    public class AController : MonoHelper, IController
    {
        [SerializeField] private int id;
        public int Id
        {
            get => id;
            set => id = value;
        }

        [SerializeField] private int level;
        public int Level
        {
            get => level;
            set => level = value;
        }
        
        [SerializeField] private string nameObj;
        public string Name
        {
            get => nameObj;
            set => nameObj = value;
        }

        /// <summary>
        /// May be left unassigned; InitTextDamage then spawns nothing.
        /// </summary>
        [SerializeField] private TextDamageSpawner textDamage;
        [HideInInspector] public int sizeMesh;
        /// <summary>
        /// Each entry's Renderer is looked up once in Awake, so meshes added after Awake are never
        /// tinted.
        /// </summary>
        public List<GameObject> modelMesh = new List<GameObject>();
        
        private static readonly int BaseColorPropertyId = Shader.PropertyToID("_BaseColor");
        private static readonly int ColorPropertyId = Shader.PropertyToID("_Color");

        /// <summary>
        /// Both counters start from the constants declared below and can be changed by subclasses.
        /// </summary>
        protected float DelayAttack = StartDelayAttack;
        protected float FlinchValue = StartFlinchValue;

        public Target thisTagret;
        public Target target;
        public Target targetMoveTo;
        public Target lastTarget;

        /// <summary>
        /// Indexed as [model slot][material slot]; each row stays null until SetDefaultColor fills
        /// it, and the flash and restore loops skip null rows.
        /// </summary>
        protected UnityEngine.Color[][] DefaultColor;
        protected int[][] DefaultColorPropertyId;
        private Renderer[] _modelRenderers;
        private Coroutine _damageColorRoutine;
        public UnityEngine.Color colorTakeDamage;
        protected const float StartDelayAttack = 25;
        protected const float StartFlinchValue = 100;
        
        public Action<AController> OnDeath;
        
        protected override void Awake()
        {
            base.Awake();
            // All three arrays share modelMesh.Count as length, so one index i refers to the same
            // model in each.
            _modelRenderers = new Renderer[modelMesh.Count];
            DefaultColor = new UnityEngine.Color[modelMesh.Count][];
            DefaultColorPropertyId = new int[modelMesh.Count][];
            for (var i = 0; i < modelMesh.Count; i++)
            {
                var model = modelMesh[i];
                // A null entry in modelMesh leaves a null renderer in its slot, and the colour
                // loops skip that slot.
                _modelRenderers[i] = model != null ? model.GetComponent<Renderer>() : null;
            }
        }

        /// <summary>
        /// Random.Range with float arguments can return any value from 0 to 101, so the chance of a
        /// crit is roughly criticalStat/101: with 30, a roll of 29.5 is a crit and 30 or more is
        /// not; 0 or less never crits, and 101 or more always does.
        /// </summary>
        protected static bool CriticalCal(float criticalStat) => criticalStat - UnityEngine.Random.Range(0, 101f) > 0;

        protected void SetDefaultColor()
        {
            for (var i = 0; i < _modelRenderers.Length; i++)
            {
                CaptureRendererColors(_modelRenderers[i], out DefaultColor[i], out DefaultColorPropertyId[i]);
            }
        }

        protected void GetDamageColorReset()
        {
            // When a flash is still running, the colours are restored first; otherwise
            // SetDefaultColor would capture the flash colour as the new default and the model
            // would stay tinted.
            if (_damageColorRoutine != null)
            {
                StopCoroutine(_damageColorRoutine);
                RestoreDefaultColors();
            }

            SetDefaultColor();
            // The handle is stored so a following hit can stop this coroutine before starting its
            // own.
            _damageColorRoutine = StartCoroutine(GetDamageColor(0.2f));
        }

        private System.Collections.IEnumerator GetDamageColor(float time)
        {
            ApplyFlashColor(colorTakeDamage);
            yield return new WaitForSeconds(time);
            RestoreDefaultColors();
            // Cleared so GetDamageColorReset knows no flash is running and does not restore
            // colours again.
            _damageColorRoutine = null;
        }

        private void ApplyFlashColor(UnityEngine.Color flashColor)
        {
            for (var i = 0; i < _modelRenderers.Length; i++)
            {
                var material = _modelRenderers[i];
                var propertyIds = DefaultColorPropertyId[i];
                if (material == null || propertyIds == null)
                {
                    continue;
                }

                var materials = material.materials;
                // The captured rows can be shorter than the current material list if materials
                // changed after capture; only slots present in both are tinted.
                var count = Mathf.Min(materials.Length, propertyIds.Length);
                for (var materialIndex = 0; materialIndex < count; materialIndex++)
                {
                    var propertyId = propertyIds[materialIndex];
                    // Zero marks a material that has neither colour property when captured.
                    if (propertyId == 0)
                    {
                        continue;
                    }

                    var mat = materials[materialIndex];
                    if (mat == null)
                    {
                        continue;
                    }

                    mat.SetColor(propertyId, flashColor);
                }
            }
        }

        private void RestoreDefaultColors()
        {
            for (var i = 0; i < _modelRenderers.Length; i++)
            {
                var material = _modelRenderers[i];
                var colors = DefaultColor[i];
                var propertyIds = DefaultColorPropertyId[i];
                if (material == null || colors == null || propertyIds == null)
                {
                    continue;
                }

                var materials = material.materials;
                // The shortest of the three lengths bounds the loop so no index runs past any of
                // the arrays.
                var count = Mathf.Min(materials.Length, Mathf.Min(colors.Length, propertyIds.Length));
                for (var materialIndex = 0; materialIndex < count; materialIndex++)
                {
                    var propertyId = propertyIds[materialIndex];
                    if (propertyId == 0)
                    {
                        continue;
                    }

                    var mat = materials[materialIndex];
                    if (mat == null)
                    {
                        continue;
                    }

                    mat.SetColor(propertyId, colors[materialIndex]);
                }
            }
        }

        /// <summary>
        /// Produces one colour and one property id per material slot of the renderer; a null
        /// renderer yields empty arrays, so later loops do nothing for that model.
        /// </summary>
        private static void CaptureRendererColors(
            Renderer renderer,
            out UnityEngine.Color[] colors,
            out int[] propertyIds)
        {
            if (renderer == null)
            {
                colors = Array.Empty<UnityEngine.Color>();
                propertyIds = Array.Empty<int>();
                return;
            }

            var materials = renderer.materials;
            colors = new UnityEngine.Color[materials.Length];
            propertyIds = new int[materials.Length];
            for (var materialIndex = 0; materialIndex < materials.Length; materialIndex++)
            {
                var material = materials[materialIndex];
                var propertyId = ResolveColorPropertyId(material);
                propertyIds[materialIndex] = propertyId;
                // Slots without a colour property get white and id 0; the id is what later tells
                // the flash and restore loops to skip them.
                colors[materialIndex] = propertyId != 0 ? material.GetColor(propertyId) : UnityEngine.Color.white;
            }
        }

        /// <summary>
        /// Prefers _BaseColor over _Color when a material has both, and returns 0 when it has
        /// neither or the material is null.
        /// </summary>
        private static int ResolveColorPropertyId(Material material)
        {
            if (material == null)
            {
                return 0;
            }

            if (material.HasProperty(BaseColorPropertyId))
            {
                return BaseColorPropertyId;
            }

            return material.HasProperty(ColorPropertyId) ? ColorPropertyId : 0;
        }

        protected void InitTextDamage(UnityEngine.Color colorText, string damageGet)
        {
            if (textDamage == null)
            {
                return;
            }

            textDamage.SpawnDamage(colorText, damageGet, transform);
        }

        public void LockTarget(GameObject targetLock)
        {
            // Unity's bool conversion treats a destroyed GameObject as false too, so a destroyed
            // target clears the lock as well as null does.
            if (!targetLock)
            {
                target = null;
                OnTargetLockChanged(null);
                return;
            }

            target = new Target(targetLock);
            OnTargetLockChanged(target);
        }

        /// <summary>
        /// Called after every LockTarget, with null when the lock was cleared.
        /// </summary>
        protected virtual void OnTargetLockChanged(Target newTarget)
        {
        }

        /// <summary>
        /// Guards LookAtTarget: while one rotation runs, further calls return at once instead of
        /// queuing.
        /// </summary>
        private bool isRotating;
        protected const float RotationSpeed = 500f;
        private const float AngleThreshold = 1.0f;

        /// <summary>
        /// Turns at 500 degrees per second toward the target's horizontal direction, one step per
        /// Update frame; at 60 fps that is about 8.3 degrees per frame, so a 180 degree turn takes
        /// about 0.36 s. It stops once within 1 degree, when the target is under 0.1 units away
        /// horizontally, or when the caller's token is cancelled or the object is destroyed.
        /// </summary>
        protected async UniTask LookAtTarget(Vector3 targetPosition, CancellationToken token = default)
        {
            if (isRotating)
                return;
            isRotating = true;

            // Linking the caller's token with the destroy token ends the loop when either one
            // fires.
            var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, this.GetCancellationTokenOnDestroy());

            try
            {
                while (!linkedTokenSource.Token.IsCancellationRequested)
                {
                    // Unity's overloaded equality reports a destroyed component as null, so the
                    // loop exits before reading its transform.
                    if (this == null)
                        break;

                    // The y difference is zeroed so the character only turns around the vertical
                    // axis and never tilts.
                    var direction = new Vector3(
                        targetPosition.x - transform.position.x,
                        0,
                        targetPosition.z - transform.position.z
                    );

                    // 0.01 is 0.1 squared; a target this close has no usable direction for
                    // LookRotation.
                    if (direction.sqrMagnitude < 0.01f)
                        break;

                    var targetRotation = Quaternion.LookRotation(direction);
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, RotationSpeed * Time.deltaTime);

                    if (Quaternion.Angle(transform.rotation, targetRotation) < AngleThreshold)
                    {
                        break;
                    }

                    await UniTask.Yield(PlayerLoopTiming.Update, linkedTokenSource.Token);
                }
            }
            catch (OperationCanceledException)
            {
                
            }
            finally
            {
                // Reset in finally so cancellation or an exception cannot leave later calls
                // blocked.
                isRotating = false;
                linkedTokenSource?.Dispose();
            }
        }
        
        /// <summary>
        /// Requires an EventSystem in the scene; EventSystem.current is dereferenced directly.
        /// </summary>
        protected static bool IsPointerOverUI() => UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
        
        private static bool wasPointerOverUIOnTouchBegan = false;
    }
}
