/*
 * Runs a character-selection screen that spawns one model for each prefab in Hero under a stage
 * transform, one per frame, and shows only the selected model. While spawning, it keeps each
 * hero's PlayerStatus and a level-1 lobby combat snapshot in arrays that run parallel to Hero. It
 * also grows one stat scale, shared by every stat slider, to the largest base stat seen.
 * UpdateHero changes the selection, toggles the models and refreshes the name and icon header, the
 * description text and the sliders. Hero must be filled before Awake and keep its size, because
 * the parallel arrays are sized from its count there.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Game.Content;
using Game.Slot.Enum;
using NorroVel.Localizations;
using Player.Camera;
using Player.Controller;
using Player.Controller.HeroController;
using SaveData.DataStorage;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using PurrNet;

namespace CharacterCreation
{
    public class SelectCharacter : Client.VContainer.MonoHelper
    {
        [Inject] WorldContent Content { get; set; }

        [SerializeField] private Transform       _modelStage;
        [SerializeField] private WowCamera       _wowCamera;
        [SerializeField] private LocalizationText _heroName;
        [SerializeField] private Image           _heroIcon;
        [SerializeField] private Sprite          _swordmanIcon;
        [SerializeField] private Sprite          _archerIcon;
        [SerializeField] private Sprite          _mageIcon;
        [SerializeField] private Sprite          _monkIcon;
        [SerializeField] private Sprite          _thiefIcon;
        [SerializeField] private LocalizationText _heroInfo;
        [SerializeField] private StatView[]      _statViews;

        /// <summary>
        /// Index into Hero and the parallel arrays. Start reads Hero[indexHero] without a bounds
        /// check, so the starting value must be valid whenever Hero is not empty.
        /// </summary>
        [HideInInspector] public int    indexHero;
        public List<HeroController> Hero;

        /// <summary>
        /// Each slot stays null until SpawnHeroes fills the entry with the same index in Hero.
        /// </summary>
        private GameObject[]                    _heroInstances;
        private PlayerStatus[]                  _heroStatuses;
        private HeroStatusSnapshot[]            _heroCombatSnapshots;
        /// <summary>
        /// Starts at 50 and only grows, so every slider keeps a maximum of at least 50.
        /// </summary>
        private int                             _statScale = MIN_STAT_SCALE;

        private const int MIN_STAT_SCALE = 50;


        public static SelectCharacter Instance { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
            _heroInstances = new GameObject[Hero.Count];
            _heroStatuses = new PlayerStatus[Hero.Count];
            _heroCombatSnapshots = new HeroStatusSnapshot[Hero.Count];
        }


        private void Start()
        {
            // The header needs only the class type, so it can show before any model exists. The
            // details wait until SpawnHeroes calls UpdateHero.
            if (Hero.Count > 0)
                RefreshHeroHeader(Hero[indexHero].classType);

            StartCoroutine(SpawnHeroes());
            _wowCamera.enabled = true;
        }

        public void UpdateHero(int index)
        {
            // An out-of-range index is ignored, and the current selection stays.
            if (index < 0 || index >= Hero.Count) return;
            indexHero = index;

            for (var i = 0; i < _heroInstances.Length; i++)
            {
                // Slots that are not spawned yet are skipped, so this works while SpawnHeroes is
                // still running.
                if (_heroInstances[i] == null) continue;
                _heroInstances[i].transform.localPosition = new Vector3(0, 0.6f, 0);
                _heroInstances[i].SetActive(i == indexHero);
            }

            RefreshHeroHeader(Hero[indexHero].classType);
            RefreshHeroDetails();
        }
        
        private void RefreshHeroHeader(ClassType classType)
        {
            // A class type with no match gives LockitKey.none and a null icon, and the icon image
            // is then hidden.
            var (lockitKey, icon) = classType switch
            {
                ClassType.Swordman => (LockitKey.hero_create_swordman_name, _swordmanIcon),
                ClassType.Archer   => (LockitKey.hero_create_archer_name,   _archerIcon),
                ClassType.Mage     => (LockitKey.hero_create_mage_name,     _mageIcon),
                ClassType.Monk     => (LockitKey.hero_create_monk_name,     _monkIcon),
                ClassType.Thief    => (LockitKey.hero_create_thief_name,    _thiefIcon),
                _                  => (LockitKey.none,                      null)
            };

            if (_heroName != null)
            {
                _heroName.rule = new Rule { lockitKey = lockitKey, EmptyIfNotTranslate = true };
                LocalizationText.Add(_heroName, _heroName.rule);
            }
            
            if (_heroIcon != null)
            {
                _heroIcon.sprite  = icon;
                _heroIcon.enabled = icon != null;
            }
        }
        
        private void RefreshHeroDetails()
        {
            // This is null until the selected hero has spawned, or when it has no base stats. In
            // that case both the text and the sliders are left unchanged.
            var stats = _heroStatuses[indexHero]?.characterBaseStats;
            if (stats == null) return;

            if (_heroInfo != null)
            {
                var combat = _heroCombatSnapshots[indexHero];
                // Float values are formatted with "0.##" and the invariant culture. For example,
                // 1.256 becomes "1.26" and 2.0 becomes "2", and a '.' is always the decimal point
                // whatever the locale.
                _heroInfo.rule = Rule.Create(
                    GetDescriptionKey(Hero[indexHero].classType),
                    combat.MaxHp,
                    combat.MaxMp,
                    combat.Attack,
                    combat.Defense,
                    combat.AttackSpeed.ToString("0.##", CultureInfo.InvariantCulture),
                    combat.Accuracy,
                    combat.Evasion,
                    combat.CriticalRate.ToString("0.##", CultureInfo.InvariantCulture),
                    combat.MoveSpeed.ToString("0.##", CultureInfo.InvariantCulture),
                    combat.AttackRange.ToString("0.##", CultureInfo.InvariantCulture)
                );
                LocalizationText.Add(_heroInfo, _heroInfo.rule);
            }

            if (_statViews == null) return;
            foreach (var statView in _statViews)
                statView.Refresh(stats, _statScale);
        }

        private static LockitKey GetDescriptionKey(ClassType classType)
        {
            return classType switch
            {
                ClassType.Swordman => LockitKey.hero_create_swordman_info,
                ClassType.Archer   => LockitKey.hero_create_archer_info,
                ClassType.Mage     => LockitKey.hero_create_mage_info,
                ClassType.Monk     => LockitKey.hero_create_monk_info,
                ClassType.Thief    => LockitKey.hero_create_thief_info,
                _                  => LockitKey.none
            };
        }

        private IEnumerator SpawnHeroes()
        {
            for (int i = 0; i < Hero.Count; i++)
            {
                // Content may swap in another prefab for this hero. Hero[i] itself is used when
                // Content is not injected or when ResolveHero returns null.
                var prefab = Content?.ResolveHero(Hero[i]) ?? Hero[i];
                var go     = UnityProxy.InstantiateDirectly(prefab, transform.position, transform.rotation, _modelStage);
                // The spawned controller component is disabled, so the model is only for display.
                go.enabled = false;

                // The coroutine waits one frame after each instantiation, so N heroes take N
                // frames. The hero's status is read only after its frame has passed.
                yield return null;

                go.transform.SetParent(_modelStage);
                go.transform.localPosition = new Vector3(0, 0.6f, 0);
                _heroInstances[i] = go.gameObject;
                _heroStatuses[i]  = go.PlayerStatus;
                // The snapshot uses level 1 and an empty SumEquip, so the screen shows base values
                // without equipment.
                _heroCombatSnapshots[i] = _heroStatuses[i].CreateLobbySnapshot(new PlayerStatusProgress { playerLevel = 1 }, new SumEquip());

                var stats = _heroStatuses[i].characterBaseStats;
                if (stats != null)
                {
                    // For example, with base stats str 12, dex 80 and con 30 against a scale of
                    // 50, the scale becomes 80. Every slider then runs from 0 to 80, so bars
                    // compare across heroes.
                    _statScale = Mathf.Max(_statScale, Mathf.Max(stats.str, stats.dex, stats.con));
                    _statScale = Mathf.Max(_statScale, Mathf.Max(stats.intelligence, stats.wit, stats.men));
                }
            }
            
            // This runs only after all heroes have spawned. It hides every model except the
            // selected one and fills in the details.
            UpdateHero(indexHero);
        }

        [System.Serializable]
        private struct StatView
        {
            [SerializeField] private CharacterStatType _stat;
            [SerializeField] private Slider           _slider;
            [SerializeField] private TMP_Text         _value;
            /// <summary>
            /// The caller passes non-null stats. A stat type with no match shows 0.
            /// </summary>
            public void Refresh(CharacterStats stats, int scale)
            {
                var value = _stat switch
                {
                    CharacterStatType.Str          => stats.str,
                    CharacterStatType.Dex          => stats.dex,
                    CharacterStatType.Con          => stats.con,
                    CharacterStatType.Intelligence => stats.intelligence,
                    CharacterStatType.Wit          => stats.wit,
                    CharacterStatType.Men          => stats.men,
                    _                              => 0
                };

                if (_slider != null)
                {
                    // The slider is a read-only bar of whole numbers, from 0 to scale.
                    // SetValueWithoutNotify sets it without firing its onValueChanged listeners.
                    _slider.interactable = false;
                    _slider.minValue     = 0;
                    _slider.maxValue     = scale;
                    _slider.wholeNumbers = true;
                    _slider.SetValueWithoutNotify(value);
                }

                if (_value != null)
                    _value.text = value.ToString();
            }
        }
    }
}
