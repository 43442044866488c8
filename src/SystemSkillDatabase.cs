/*
 * Holds system skill definitions and exposes them through a static Instance that prefers a live
 * copy and otherwise loads the prefab from Resources. A live copy registers itself in Awake,
 * survives scene loads and normalizes its definitions; lookups scan the list linearly.
 */
using System.Collections.Generic;
using UnityEngine;
using PurrNet;
using Game.Skill;

public sealed class SystemSkillDatabase : MonoBehaviour
{
    public const string PrefabPath = "Assets/Client/Game/Runtime/Resources/Prefabs/Data/System_Skill.prefab";
    public const string PrefabResourcePath = "Prefabs/Data/System_Skill";
    public const int EquipmentGradePenaltySkillIdBase = 93000;

    [SerializeField] private List<SystemSkillDefinition> _skills = new List<SystemSkillDefinition>();

    private static SystemSkillDatabase _loadedPrefabDatabase;

    public IReadOnlyList<SystemSkillDefinition> Skills => _skills;

    private void Awake()
    {
        // A later Awake replaces whatever Instance cached, including a prefab loaded from
        // Resources.
        _loadedPrefabDatabase = this;
        DontDestroyOnLoad(gameObject);
        NormalizeDefinitions();
    }

    private void OnDestroy()
    {
        // Clears the cache only when it still points at this object, so destroying an older copy
        // leaves a newer one registered.
        if (_loadedPrefabDatabase == this)
            _loadedPrefabDatabase = null;
    }

    public static SystemSkillDatabase Instance
    {
        get
        {
            if (_loadedPrefabDatabase != null)
                return _loadedPrefabDatabase;

            var prefab = Resources.Load<GameObject>(PrefabResourcePath);
            // The prefab asset is not instantiated here, so its Awake does not run; a failed load
            // caches null, and the next access tries loading again.
            _loadedPrefabDatabase = prefab != null ? prefab.GetComponent<SystemSkillDatabase>() : null;
            return _loadedPrefabDatabase;
        }
    }

    public bool TryGetSkillBySkillId(int skillId, out ActiveSkillSupport skill)
    {
        skill = null;
        // Zero and negative IDs are rejected; when IDs are duplicated, the first matching entry
        // wins.
        if (skillId <= 0 || _skills == null)
            return false;

        for (int i = 0; i < _skills.Count; i++)
        {
            SystemSkillDefinition definition = _skills[i];
            if (definition?.Skill == null || definition.Skill.skillID != skillId)
                continue;

            skill = definition.Skill;
            return true;
        }

        return false;
    }

    public static int GetEquipmentGradePenaltySkillId(int gradePenaltyLevel)
    {
        // Levels are clamped to 1 through 4: level 0 gives 93001, level 2 gives 93002 and level 9
        // gives 93004.
        int clampedLevel = Mathf.Clamp(gradePenaltyLevel, 1, 4);
        return EquipmentGradePenaltySkillIdBase + clampedLevel;
    }

    public bool TryGetDefinition(string definitionId, out SystemSkillDefinition definition)
    {
        definition = null;
        if (string.IsNullOrWhiteSpace(definitionId) || _skills == null)
            return false;

        for (int i = 0; i < _skills.Count; i++)
        {
            SystemSkillDefinition entry = _skills[i];
            if (entry == null || entry.DefinitionId != definitionId)
                continue;

            definition = entry;
            return true;
        }

        return false;
    }

    private void OnValidate()
    {
        NormalizeDefinitions();
    }

    private void NormalizeDefinitions()
    {
        if (_skills == null)
            return;

        for (int i = 0; i < _skills.Count; i++)
        {
            var entry = _skills[i];
            entry?.Normalize();
        }
    }
}
