/*
 * Singleton scene component that switches groups of environment objects according to the TOD_Sky
 * day state, and hands out teleport points and the hero spawn point. If no TOD_Sky instance exists
 * at Start, it sets up nothing. In a batch-mode player it drives only tornadoes and volcanoes,
 * through TOD_Time sunrise, sunset and day events. Elsewhere it caps sky update costs on mobile
 * and reruns the enabled groups on the sky's ChangeDay event. Each Govern flag opts its group in,
 * each setter tolerates a null array and null entries, and OnDestroy removes whichever
 * subscriptions were made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Locations;
using Player.Controller;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Script.Environment
{
    public class EnviromentManager : MonoBehaviour
    {
        public static EnviromentManager Instance;
        
        [Header("BonFire")]
        [SerializeField] private bool BonFireGovern;
        [SerializeField] private GameObject[] BonFire;
        
        [Header("Forest Fog Enviroment")]
        [SerializeField] private bool ForestFogGovern;
        [SerializeField] private GameObject[] Fogs;
        
        [Header("Tornado")]
        [SerializeField] private bool TornadoGovern;
        [SerializeField] private GameObject[] Tornados;
        
        [Header("Volcano Enviroment")]
        [SerializeField] private bool VolcanoGovern;
        [SerializeField] private GameObject[] Volcanos;
        
        [Header("Water")]
        [SerializeField] private bool WaterGovern;
        [SerializeField] private MeshRenderer[] currentWaterRenderer;
        [SerializeField] private Material WaterNight;
        [SerializeField] private Material WaterDay;
        
        [Header("Ligth")]
        [SerializeField] private bool LightGovern;
        [SerializeField] private GameObject[] Lights;
        
        [Header("Teleport Position")]
        [FormerlySerializedAs("TeleportPosition")]
        [SerializeField] 
        private List<TeleportData> teleportPosition;
        
        [SerializeField]
        private SpawnPointHero spawnPointHero;
        
        private TOD_Sky _environmentTodSky;
        private TOD_Time _environmentTime;
        /// <summary>
        /// True only in a non-editor player started in batch mode; inside the editor the visual
        /// path always runs.
        /// </summary>
        private static bool ShouldSkipVisualUpdates => !Application.isEditor && Application.isBatchMode;

        /// <summary>
        /// Returns the Position of the first entry whose Type matches, or null when no entry
        /// matches.
        /// </summary>
        public Transform TeleportPosition(TeleportType type)
        {
            return teleportPosition.FirstOrDefault(a => a.Type == type)?.Position;
        }

        public SpawnPointHero SpawnPointHero => spawnPointHero;

        private void Awake()
        {
            if (Instance == this)
            {
                DestroyImmediate(gameObject);
                return;
            }
            
            // Sets the static reference to this component, replacing any earlier one.
            Instance = this;
        }
        
        private void Start()
        {
            _environmentTodSky = TOD_Sky.Instance;

            // With no sky, no events are subscribed, so none of the groups are ever switched by
            // this component.
            if (!_environmentTodSky)
            {
                return;
            }

            if (ShouldSkipVisualUpdates)
            {
                InitializeServerGameplayEnvironment();
                return;
            }

            // The visual path has no initial call: groups keep their scene state until the sky
            // first raises ChangeDay.
            ApplyMobileSkyOptimizations();
            _environmentTodSky.ChangeDay += UpdateEnviromentManager;
        }

        private void InitializeServerGameplayEnvironment()
        {
            // Applies the current state at once, because the TOD_Time events below fire only at
            // transitions.
            UpdateServerGameplayEnvironment();

            // TOD_Time is looked up on the sky's own GameObject; without it, the state set just
            // above is never updated again.
            _environmentTime = _environmentTodSky.GetComponent<TOD_Time>();
            if (!_environmentTime)
            {
                Debug.LogError("[EnviromentManager] TOD_Time is required to update gameplay environment on dedicated server.", this);
                return;
            }

            // Sunrise turns tornadoes on, sunset turns them off, and each new day re-evaluates the
            // volcano day parity.
            _environmentTime.OnSunrise += EnableServerDayEnvironment;
            _environmentTime.OnSunset += EnableServerNightEnvironment;
            _environmentTime.OnDay += UpdateServerCalendarEnvironment;
        }

        private void UpdateServerGameplayEnvironment()
        {
            if (!_environmentTodSky)
            {
                return;
            }

            if (TornadoGovern) SetTornado();
            if (VolcanoGovern) SetVolcano();
        }

        private void EnableServerDayEnvironment()
        {
            if (TornadoGovern) SetTornado(true);
        }

        private void EnableServerNightEnvironment()
        {
            if (TornadoGovern) SetTornado(false);
        }

        private void UpdateServerCalendarEnvironment()
        {
            if (VolcanoGovern) SetVolcano();
        }

        private void ApplyMobileSkyOptimizations()
        {
            // Runs only on mobile platforms.
            if (!_environmentTodSky || !Application.isMobilePlatform)
            {
                return;
            }

            // Mathf.Max only raises the update intervals, to at least 0.1 s, 2 s and 5 s, and
            // leaves longer configured intervals alone.
            _environmentTodSky.Light.UpdateInterval = Mathf.Max(_environmentTodSky.Light.UpdateInterval, 0.1f);
            _environmentTodSky.Ambient.UpdateInterval = Mathf.Max(_environmentTodSky.Ambient.UpdateInterval, 2f);
            _environmentTodSky.Reflection.UpdateInterval = Mathf.Max(_environmentTodSky.Reflection.UpdateInterval, 5f);
            _environmentTodSky.Clouds.Scattering = 0f;
            // Cloud scattering is zeroed, and brightness and saturation are capped at 1.2 and 0.25
            // without raising lower values.
            _environmentTodSky.Clouds.Brightness = Mathf.Min(_environmentTodSky.Clouds.Brightness, 1.2f);
            _environmentTodSky.Clouds.Saturation = Mathf.Min(_environmentTodSky.Clouds.Saturation, 0.25f);
        }
        
        private void UpdateEnviromentManager()
        {
            if (!_environmentTodSky || ShouldSkipVisualUpdates)
            {
                return;
            }

            // Water is switched on every ChangeDay no matter what the flags say; the other groups
            // follow their Govern flags.
            SetWater();

            if (ForestFogGovern) SetFog();
            if (VolcanoGovern)SetVolcano();
            if (TornadoGovern) SetTornado();
            if (BonFireGovern) SetBonFire();
            if (LightGovern) SetLight();
        }

        private void SetLight()
        {
            if (Lights == null)
            {
                return;
            }

            foreach (var light in Lights)
            {
                if (light != null)
                {
                    // Lights are active only at night.
                    light.SetActive(!_environmentTodSky.IsDay);
                }
            }
        }

        private void SetWater()
        {
            if (currentWaterRenderer == null)
            {
                return;
            }

            // Swaps the material on each water renderer, using the night material when the sky
            // reports night and the day material otherwise.
            if (!_environmentTodSky.IsDay)
            {
                foreach (var water in currentWaterRenderer)
                {
                    if (water != null)
                    {
                        water.material = WaterNight;
                    }
                }
            }
            else
            {
                foreach (var water in currentWaterRenderer)
                {
                    if (water != null)
                    {
                        water.material = WaterDay;
                    }
                }
            }
        }

        private void SetFog()
        {
            if (Fogs == null)
            {
                return;
            }

            foreach (var fog in Fogs)
            {
                if (fog != null)
                {
                    // Fog objects are active only at night.
                    fog.SetActive(!_environmentTodSky.IsDay);
                }
            }
        }

        private void SetVolcano()
        {
            if (Volcanos == null)
            {
                return;
            }

            foreach (var volcano in Volcanos)
            {
                if (volcano != null)
                {
                    // Volcanoes are active on odd day numbers: day 3 turns them on, day 4 turns
                    // them off.
                    volcano.SetActive(_environmentTodSky.Cycle.Day % 2 != 0);
                }
            }
        }

        private void SetTornado()
        {
            // On the visual path tornadoes follow IsDay, so they are active during the day.
            SetTornado(_environmentTodSky.IsDay);
        }

        /// <summary>
        /// The server's sunrise and sunset handlers call this overload, since they already know the
        /// state they want.
        /// </summary>
        private void SetTornado(bool isActive)
        {
            if (Tornados == null)
            {
                return;
            }

            foreach (var tornado in Tornados)
            {
                if (tornado != null)
                {
                    tornado.SetActive(isActive);
                }
            }
        }

        private void SetBonFire()
        {
            if (BonFire == null)
            {
                return;
            }

            foreach (var bonFire in BonFire)
            {
                if (bonFire != null)
                {
                    // Bonfires are active only at night.
                    bonFire.SetActive(!_environmentTodSky.IsDay);
                }
            }
        }
        
        [Serializable]
        public class TeleportData
        {
            /// <summary>
            /// The key that TeleportPosition matches on.
            /// </summary>
            public TeleportType Type;
            public Transform Position;
            public string PointName;
        }

        private void OnDestroy()
        {
            // The ChangeDay subscription exists only on the visual path, but removing a handler
            // that was never added does no harm.
            if (_environmentTodSky)
            {
                _environmentTodSky.ChangeDay -= UpdateEnviromentManager;
            }

            // _environmentTime is assigned only on the server path, so clients stop here.
            if (!_environmentTime)
            {
                return;
            }

            _environmentTime.OnSunrise -= EnableServerDayEnvironment;
            _environmentTime.OnSunset -= EnableServerNightEnvironment;
            _environmentTime.OnDay -= UpdateServerCalendarEnvironment;
        }
    }
}
