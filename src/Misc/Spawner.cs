/*
 * Keeps up to limitSpawn AController instances alive at random points inside a radius around this
 * object, each dropped onto the location's surface. Start sizes the slot array and fills it
 * through EnsurePopulation. When a spawned enemy reports release through its callback, its slot is
 * freed and a deadline is queued. RespawnScheduler then spawns a replacement once that deadline
 * passes. Server-authoritative spawners with a location are listed in static tables, so
 * SetLocationPopulationActive can switch a whole location on or off. Networked spawns are briefly
 * moved to the scene root for the PurrNet spawn call.
 */
using System.Collections.Generic;
using Assets.Script.Environment;
using Client.VContainer;
using Game.Controller;
using Game.Locations;
using PurrNet;
using Server;
using UnityEngine;
using UnityEngine.AI;
using VContainer;

namespace Misc
{
	public class Spawner : MonoBehaviour
	{
		/// <summary>
		/// Filled only by server-authoritative spawners whose location is not None; a key is
		/// removed when its last spawner is destroyed.
		/// </summary>
		private static readonly Dictionary<LocationsType, List<Spawner>> SpawnersByLocation = new Dictionary<LocationsType, List<Spawner>>();
		/// <summary>
		/// The same spawners as one flat list, exposed read-only through RegisteredServerSpawners.
		/// </summary>
		private static readonly List<Spawner> SERVER_SPAWNERS = new List<Spawner>();
		/// <summary>
		/// One buffer shared by every spawner for RaycastNonAlloc; a ray that crosses more than 16
		/// colliders only reports 16 of them.
		/// </summary>
		private static readonly RaycastHit[] SurfaceRaycastHits = new RaycastHit[16];

		[Inject] public NetworkManager NetworkManager { get; set; }
		public static IReadOnlyList<Spawner> RegisteredServerSpawners => SERVER_SPAWNERS;
		public LocationsType ServerLocation => _locationType;
		public bool IsServerPopulationActive => _serverLocationActive;
		/// <summary>
		/// Clamps a negative areaSpawn to 0 for outside readers; RandomPointInSpawnArea uses the
		/// raw field.
		/// </summary>
		internal float ServerSpawnRadius => Mathf.Max(0f, areaSpawn);

		[SerializeField] private List<AController> spawnList;
		[SerializeField] private int limitSpawn;
		[SerializeField] private float spawnTimer;
		[SerializeField] private float areaSpawn;
		[SerializeField] private bool showArea;
		[SerializeField] private Color areaColor;
		/// <summary>
		/// Random points tried per spawn while any controller is alive; the point farthest from its
		/// nearest live controller wins.
		/// </summary>
		[SerializeField] [Min(1)] private int spawnPositionCandidateCount = 16;
		/// <summary>
		/// When true, spawning needs a PurrNet server, spawns are networked, and location gating
		/// applies.
		/// </summary>
		[SerializeField] private bool _serverAuthoritative = false;
		[SerializeField] private LocationsType _locationType = LocationsType.None;

		private const float SURFACE_RAYCAST_ORIGIN_HEIGHT = 10000f;
		/// <summary>
		/// A ray starting at 10000 and travelling 20000 down covers surfaces between heights 10000
		/// and -10000.
		/// </summary>
		private const float SURFACE_RAYCAST_DISTANCE = 20000f;

		/// <summary>
		/// Slot array of length limitSpawn where null marks a free slot; _activeControllerCount
		/// counts the filled ones.
		/// </summary>
		private AController[] _activeControllers;
		/// <summary>
		/// Respawn times in Time.time seconds; the scheduler only looks at the front entry.
		/// </summary>
		private Queue<float> _respawnDeadlines;
		private int _activeControllerCount;
		/// <summary>
		/// Scratch vectors reused so position math creates no new values per call.
		/// </summary>
		private Vector3 _randomSpawnVector;
		private Vector3 _candidateSpawnVector;
		private Terrain[] _locationTerrains;
		private Transform _locationRoot;
		private Coroutine _respawnCoroutine;
		private bool _serverLocationActive;

		/// <summary>
		/// Lifts spawns slightly above the sampled surface.
		/// </summary>
		private const float SPAWN_HEIGHT_OFFSET = 0.05f;

		private void Awake()
		{
			// Registration happens in Awake, so SetLocationPopulationActive can reach this spawner
			// before its Start runs.
			RegisterLocationSpawner();
			CacheLocationTerrains();
		}

		private void Start()
		{
			if (!CanSpawn())
			{
				return;
			}

			if (!HasValidSpawnPrefabs())
			{
				DisableSpawnerDueToInvalidConfig();
				return;
			}

			// Runs only after CanSpawn passes, so on a client of a server-authoritative spawner
			// the array stays null and later slot operations bail out.
			_activeControllers = new AController[limitSpawn];
			// A gated spawner starts inactive unless its location was switched on between Awake
			// and Start. That earlier EnsurePopulation call returned early because the array was
			// still null, so the first fill happens here.
			_serverLocationActive = ShouldPopulateServerLocation();
			if (_serverLocationActive)
			{
				EnsurePopulation();
			}
		}

		private void OnDestroy()
		{
			UnregisterLocationSpawner();
		}

		private void OnEnable()
		{
			if (_respawnCoroutine == null && _respawnDeadlines != null && _respawnDeadlines.Count > 0)
			{
				Coroutine scheduler = StartCoroutine(RespawnScheduler());
				// A scheduler whose deadlines were all due ends inside StartCoroutine; its handle is
				// kept only while deadlines remain, so a finished one never blocks the next start.
				if (_respawnDeadlines.Count > 0)
				{
					_respawnCoroutine = scheduler;
				}
			}
		}

		private void OnDisable()
		{
			// Deactivating the object stops coroutines but disabling the component does not, so the
			// scheduler is stopped here either way and OnEnable starts it again.
			if (_respawnCoroutine != null)
			{
				StopCoroutine(_respawnCoroutine);
				_respawnCoroutine = null;
			}
		}

		/// <summary>
		/// A non-authoritative spawner may always spawn; an authoritative one may only spawn on the
		/// PurrNet server.
		/// </summary>
		private bool CanSpawn()
		{
			if (!_serverAuthoritative)
			{
				return true;
			}

			return PurrNet.NetworkManager.main != null && PurrNet.NetworkManager.main.isServer;
		}

		/// <summary>
		/// Ignores None and locations with no registered spawner; destroyed entries are skipped.
		/// </summary>
		public static void SetLocationPopulationActive(LocationsType location, bool active)
		{
			if (location == LocationsType.None ||
			    !SpawnersByLocation.TryGetValue(location, out List<Spawner> spawners))
			{
				return;
			}

			for (int index = 0; index < spawners.Count; index++)
			{
				Spawner spawner = spawners[index];
				if (spawner != null)
				{
					spawner.SetServerLocationActive(active);
				}
			}
		}

		/// <summary>
		/// Waits for the front deadline, then handles every entry already due. A due entry spawns
		/// only if the location is active, spawning is allowed and a slot is free. Otherwise it is
		/// dropped, not retried. Only a failed SpawnMonster requeues, at least 0.1s later, so a
		/// failure can't loop within one frame. Example: spawnTimer 5 and a release at t=10 gives a
		/// spawn at about t=15.
		/// </summary>
		private System.Collections.Generic.IEnumerator<WaitForSeconds> RespawnScheduler()
		{
			while (_respawnDeadlines != null && _respawnDeadlines.Count > 0)
			{
				float waitTime = Mathf.Max(0f, _respawnDeadlines.Peek() - Time.time);
				if (waitTime > 0f)
				{
					yield return new WaitForSeconds(waitTime);
				}

				while (_respawnDeadlines.Count > 0 && _respawnDeadlines.Peek() <= Time.time)
				{
					_respawnDeadlines.Dequeue();

					if (ShouldPopulateServerLocation() && CanSpawn() &&
					    _activeControllerCount < limitSpawn &&
					    !SpawnMonster())
					{
						_respawnDeadlines.Enqueue(Time.time + Mathf.Max(0.1f, spawnTimer));
					}
				}
			}

			// Clearing the handle when the queue empties lets ReleaseSpawnSlot start a fresh
			// scheduler.
			_respawnCoroutine = null;
		}

		/// <summary>
		/// With no live controllers, one random point is used. Otherwise it picks the best of N
		/// candidates by distance to the nearest controller. For candidates whose nearest
		/// controllers are 2 and 3 units away (squared 4 and 9), the second wins. The -1 start
		/// makes sure the first candidate is always taken.
		/// </summary>
		private Vector3 RandomPos(out Terrain spawnTerrain)
		{
			if (_activeControllerCount <= 0)
			{
				return RandomPointInSpawnArea(out spawnTerrain);
			}

			float bestClosestDistanceSqr = -1f;
			Vector3 bestPos = transform.position;
			Terrain bestTerrain = null;

			int candidateCount = Mathf.Max(1, spawnPositionCandidateCount);
			for (int i = 0; i < candidateCount; i++)
			{
				Vector3 candidatePos = RandomPointInSpawnArea(out Terrain candidateTerrain);
				float closestDistanceSqr = GetClosestActiveControllerDistanceSqr(candidatePos);

				if (closestDistanceSqr > bestClosestDistanceSqr)
				{
					bestClosestDistanceSqr = closestDistanceSqr;
					bestPos = candidatePos;
					bestTerrain = candidateTerrain;
				}
			}

			spawnTerrain = bestTerrain;
			return bestPos;
		}

		private Vector3 RandomPointInSpawnArea(out Terrain spawnTerrain)
		{
			float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
			// The square root spreads points evenly over the disc's area; a raw random radius
			// would bunch them near the centre.
			float radius = Mathf.Sqrt(UnityEngine.Random.value) * areaSpawn;

			_randomSpawnVector.x = Mathf.Cos(angle) * radius + transform.position.x;
			_randomSpawnVector.z = Mathf.Sin(angle) * radius + transform.position.z;
			// Starts at the spawner's height; surface alignment replaces y when it succeeds.
			_randomSpawnVector.y = transform.position.y;

			if (TryAlignToLocationSurface(_randomSpawnVector, out Vector3 alignedPosition, out spawnTerrain))
			{
				return alignedPosition;
			}

			return _randomSpawnVector;
		}

		/// <summary>
		/// Horizontal distance only, so height differences on slopes are ignored; returns
		/// float.MaxValue when every slot is empty.
		/// </summary>
		private float GetClosestActiveControllerDistanceSqr(Vector3 position)
		{
			float closestDistanceSqr = float.MaxValue;

			for (int i = 0; i < _activeControllers.Length; i++)
			{
				AController controller = _activeControllers[i];
				if (controller == null)
				{
					continue;
				}

				_candidateSpawnVector.x = controller.transform.position.x - position.x;
				_candidateSpawnVector.y = 0f;
				_candidateSpawnVector.z = controller.transform.position.z - position.z;

				float distanceSqr = _candidateSpawnVector.sqrMagnitude;
				if (distanceSqr < closestDistanceSqr)
				{
					closestDistanceSqr = distanceSqr;
				}
			}

			return closestDistanceSqr;
		}

		/// <summary>
		/// The enemy is set up (scope, patrol terrain, release callback) before it takes a slot.
		/// Each later failure undoes the earlier steps and destroys the instance. A false result
		/// makes EnsurePopulation stop, while the scheduler retries.
		/// </summary>
		private bool SpawnMonster()
		{
			if (!TryGetRandomSpawnPrefab(out AController selectedPrefab))
			{
				return false;
			}

			Vector3 pos = RandomPos(out Terrain spawnTerrain) + Vector3.up * SPAWN_HEIGHT_OFFSET;
			// Spawned as a child of the spawner, with the spawner's rotation.
			GameObject spawnedObj = UnityProxy.Instantiate(selectedPrefab.gameObject, pos, transform.rotation, transform);
			if (spawnedObj == null)
			{
				return false;
			}

			AController controller = spawnedObj.GetComponent<AController>();
			if (controller == null)
			{
				UnityProxy.Destroy(spawnedObj);
				return false;
			}

			EnemyController enemyController = controller as EnemyController;
			if (enemyController != null)
			{
				enemyController.InjectScope(MonoHelper.Scope);
				enemyController.SetPatrolTerrain(spawnTerrain);
				enemyController.SetSpawnReleaseCallback(ReleaseSpawnSlot);
			}

			if (!TryRegisterActiveController(controller))
			{
				// Clears the callback so the discarded instance keeps no link back to this
				// spawner.
				enemyController?.SetSpawnReleaseCallback(null);
				UnityProxy.Destroy(spawnedObj);
				return false;
			}

			if (_serverAuthoritative)
			{
				ServerSpawnNaming.Apply(spawnedObj);
				if (spawnedObj.TryGetComponent(out EnemyIdentity enemyIdentity))
				{
					enemyIdentity.SetLocation(_locationType);
				}

				PurrNet.NetworkBehaviour identity = spawnedObj.GetComponent<PurrNet.NetworkBehaviour>();
				if (identity == null)
				{
					enemyController?.SetSpawnReleaseCallback(null);
					// Frees the slot taken just above, since this instance will not go live.
					TryUnregisterActiveController(controller);
					UnityProxy.Destroy(spawnedObj);
					return false;
				}

				SpawnNetworkedController(identity, selectedPrefab.gameObject);
			}
			else
			{
				ServerSpawnNaming.ApplyClient(spawnedObj);
			}

			return true;
		}

		/// <summary>
		/// Spawns with the object at the scene root, keeping its world pose. The finally block puts
		/// it back under the spawner even if Spawn throws. The NetworkTransform is told to ignore
		/// both parent changes.
		/// </summary>
		private void SpawnNetworkedController(PurrNet.NetworkBehaviour identity, GameObject prefab)
		{
			NetworkTransform networkTransform = identity.GetComponent<NetworkTransform>();
			networkTransform?.StartIgnoringParentChanges();

			identity.transform.SetParent(null, true);
			try
			{
				identity.Spawn(prefab);
			}
			finally
			{
				identity.transform.SetParent(transform, true);
				networkTransform?.StopIgnoringParentChanges();
			}
		}

		private void EnsurePopulation()
		{
			if (!ShouldPopulateServerLocation() || _activeControllers == null)
			{
				return;
			}

			// Attempts only the missing count: limit 5 with 2 alive gives 3 attempts, stopping at
			// the first failure.
			for (int i = _activeControllerCount; i < limitSpawn; i++)
			{
				if (!SpawnMonster())
				{
					break;
				}
			}
		}

		/// <summary>
		/// True once any entry is non-null.
		/// </summary>
		private bool HasValidSpawnPrefabs()
		{
			if (spawnList == null || spawnList.Count == 0)
			{
				return false;
			}

			for (int i = 0; i < spawnList.Count; i++)
			{
				if (spawnList[i] != null)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Picks evenly among non-null entries by counting them and then walking to the chosen one.
		/// For [A, null, B], a roll of 1 skips A (down to 0), skips null and returns B. An empty
		/// list turns the spawner off.
		/// </summary>
		private bool TryGetRandomSpawnPrefab(out AController prefab)
		{
			prefab = null;

			if (spawnList == null || spawnList.Count == 0)
			{
				DisableSpawnerDueToInvalidConfig();
				return false;
			}

			int validPrefabCount = 0;
			for (int i = 0; i < spawnList.Count; i++)
			{
				if (spawnList[i] != null)
				{
					validPrefabCount++;
				}
			}

			if (validPrefabCount == 0)
			{
				DisableSpawnerDueToInvalidConfig();
				return false;
			}

			int selectedPrefabIndex = UnityEngine.Random.Range(0, validPrefabCount);
			for (int i = 0; i < spawnList.Count; i++)
			{
				if (spawnList[i] == null)
				{
					continue;
				}

				if (selectedPrefabIndex == 0)
				{
					prefab = spawnList[i];
					return true;
				}

				selectedPrefabIndex--;
			}

			DisableSpawnerDueToInvalidConfig();
			return false;
		}

		/// <summary>
		/// Stops pending respawns and disables the component; controllers already spawned stay
		/// alive.
		/// </summary>
		private void DisableSpawnerDueToInvalidConfig()
		{
			if (_respawnCoroutine != null)
			{
				StopCoroutine(_respawnCoroutine);
				_respawnCoroutine = null;
			}

			_respawnDeadlines?.Clear();
			enabled = false;
		}

		/// <summary>
		/// Called back by a spawned EnemyController. `this == null` catches a destroyed spawner,
		/// and the unregister check ignores unknown or repeated releases. An inactive location
		/// frees the slot without queueing; reactivation refills through EnsurePopulation. When
		/// inactive or disabled, OnEnable starts the scheduler later.
		/// </summary>
		private void ReleaseSpawnSlot(EnemyController npc)
		{
			if (this == null || npc == null || !TryUnregisterActiveController(npc))
			{
				return;
			}

			if (!ShouldPopulateServerLocation())
			{
				return;
			}

			if (_respawnDeadlines == null)
			{
				_respawnDeadlines = new Queue<float>(limitSpawn);
			}

			_respawnDeadlines.Enqueue(Time.time + Mathf.Max(0f, spawnTimer));
			if (_respawnCoroutine == null && isActiveAndEnabled)
			{
				_respawnCoroutine = StartCoroutine(RespawnScheduler());
			}
		}

		/// <summary>
		/// Takes the first free slot; false when every slot is full.
		/// </summary>
		private bool TryRegisterActiveController(AController controller)
		{
			for (int i = 0; i < _activeControllers.Length; i++)
			{
				if (_activeControllers[i] == null)
				{
					_activeControllers[i] = controller;
					_activeControllerCount++;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Matches by reference; the count is clamped so it never goes below 0.
		/// </summary>
		private bool TryUnregisterActiveController(AController controller)
		{
			if (_activeControllers == null)
			{
				return false;
			}

			for (int i = 0; i < _activeControllers.Length; i++)
			{
				if (_activeControllers[i] == controller)
				{
					_activeControllers[i] = null;
					_activeControllerCount = Mathf.Max(0, _activeControllerCount - 1);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Prefers an EnviromentManager ancestor and all terrains under it, then a single ancestor
		/// Terrain. With neither, any collider counts for alignment and there is no terrain
		/// fallback.
		/// </summary>
		private void CacheLocationTerrains()
		{
			EnviromentManager locationManager = GetComponentInParent<EnviromentManager>(true);
			if (locationManager != null)
			{
				_locationRoot = locationManager.transform;
				_locationTerrains = locationManager.GetComponentsInChildren<Terrain>(true);
				return;
			}

			Terrain terrain = GetComponentInParent<Terrain>(true);
			if (terrain != null)
			{
				_locationRoot = terrain.transform;
				_locationTerrains = new[] { terrain };
			}
		}

		/// <summary>
		/// Casts down from high above and keeps the nearest hit belonging to the location. Without
		/// one, it uses the terrain height, which SampleHeight gives relative to the terrain, plus
		/// the terrain's y. It returns false, with the position unchanged, only when there is no
		/// hit and no terrain. The terrain out value is set on every path.
		/// </summary>
		private bool TryAlignToLocationSurface(Vector3 position, out Vector3 alignedPosition, out Terrain terrain)
		{
			terrain = GetTerrainForPosition(position);

			Vector3 rayOrigin = new Vector3(position.x, SURFACE_RAYCAST_ORIGIN_HEIGHT, position.z);
			int hitCount = Physics.RaycastNonAlloc(rayOrigin, Vector3.down, SurfaceRaycastHits,
				SURFACE_RAYCAST_DISTANCE, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
			int bestHitIndex = -1;
			float bestHitDistance = float.MaxValue;

			for (int i = 0; i < hitCount; i++)
			{
				RaycastHit hit = SurfaceRaycastHits[i];
				if (!IsLocationCollider(hit.collider) || hit.distance >= bestHitDistance)
				{
					continue;
				}

				bestHitIndex = i;
				bestHitDistance = hit.distance;
			}

			if (bestHitIndex >= 0)
			{
				alignedPosition = SurfaceRaycastHits[bestHitIndex].point;
				return true;
			}

			if (terrain == null)
			{
				alignedPosition = position;
				return false;
			}

			Vector3 terrainPosition = terrain.GetPosition();
			float terrainSurfaceHeight =
				terrain.SampleHeight(position) + terrainPosition.y;
			alignedPosition = new Vector3(position.x, terrainSurfaceHeight, position.z);
			return true;
		}

		private bool IsLocationCollider(Collider collider)
		{
			// With no location root, any collider is accepted.
			return collider != null &&
			       (_locationRoot == null || collider.transform.IsChildOf(_locationRoot));
		}

		/// <summary>
		/// Returns the first terrain whose XZ bounds contain the point; bounds are inclusive, so on
		/// a shared edge the earlier terrain wins.
		/// </summary>
		private Terrain GetTerrainForPosition(Vector3 position)
		{
			if (_locationTerrains == null)
			{
				return null;
			}

			for (int i = 0; i < _locationTerrains.Length; i++)
			{
				Terrain terrain = _locationTerrains[i];
				if (IsInsideTerrain(position, terrain))
				{
					return terrain;
				}
			}

			return null;
		}

		private static bool IsInsideTerrain(Vector3 position, Terrain terrain)
		{
			if (terrain == null || terrain.terrainData == null)
			{
				return false;
			}

			Vector3 terrainPosition = terrain.GetPosition();
			Vector3 terrainSize = terrain.terrainData.size;
			return position.x >= terrainPosition.x &&
			       position.x <= terrainPosition.x + terrainSize.x &&
			       position.z >= terrainPosition.z &&
			       position.z <= terrainPosition.z + terrainSize.z;
		}

		/// <summary>
		/// With showArea off, a fixed translucent sphere shows only while selected; with it on,
		/// OnDrawGizmos draws it all the time in areaColor.
		/// </summary>
		private void OnDrawGizmosSelected()
		{
			if (showArea)
			{
				return;
			}

			Gizmos.color = new Color(0f, 0.5f, 0.5f, 0.3f);
			Gizmos.DrawSphere(transform.position, areaSpawn);
		}

		private void OnDrawGizmos()
		{
			if (!showArea)
			{
				return;
			}

			Gizmos.color = areaColor;
			Gizmos.DrawSphere(transform.position, areaSpawn);
		}

		/// <summary>
		/// Only authoritative spawners with a real location are gated; all others always populate.
		/// </summary>
		private bool ShouldPopulateServerLocation()
		{
			if (!_serverAuthoritative)
			{
				return true;
			}

			if (_locationType == LocationsType.None)
			{
				return true;
			}

			return _serverLocationActive;
		}

		/// <summary>
		/// Repeated values are ignored. Switching off stops the scheduler and drops deadlines but
		/// keeps live controllers; switching on tops up the population.
		/// </summary>
		private void SetServerLocationActive(bool active)
		{
			if (!_serverAuthoritative || _locationType == LocationsType.None)
			{
				return;
			}

			if (_serverLocationActive == active)
			{
				return;
			}

			_serverLocationActive = active;
			if (!_serverLocationActive)
			{
				if (_respawnCoroutine != null)
				{
					StopCoroutine(_respawnCoroutine);
					_respawnCoroutine = null;
				}

				_respawnDeadlines?.Clear();
				return;
			}

			EnsurePopulation();
		}

		internal void SetServerSpatialActive(bool active)
		{
			SetServerLocationActive(active);
		}

		/// <summary>
		/// The Contains checks keep a spawner from being listed twice.
		/// </summary>
		private void RegisterLocationSpawner()
		{
			if (!_serverAuthoritative || _locationType == LocationsType.None)
			{
				return;
			}

			if (!SpawnersByLocation.TryGetValue(_locationType, out List<Spawner> spawners))
			{
				spawners = new List<Spawner>();
				SpawnersByLocation.Add(_locationType, spawners);
			}

			if (!spawners.Contains(this))
			{
				spawners.Add(this);
			}

			if (!SERVER_SPAWNERS.Contains(this))
			{
				SERVER_SPAWNERS.Add(this);
			}
		}

		private void UnregisterLocationSpawner()
		{
			if (!_serverAuthoritative || _locationType == LocationsType.None)
			{
				return;
			}

			SERVER_SPAWNERS.Remove(this);
			if (!SpawnersByLocation.TryGetValue(_locationType, out List<Spawner> spawners))
			{
				return;
			}

			spawners.Remove(this);
			if (spawners.Count == 0)
			{
				SpawnersByLocation.Remove(_locationType);
			}
		}
	}
}
