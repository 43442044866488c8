/*
 * Scene-held list of enemy support skill definitions, published through a static Instance that
 * survives scene loads. Lookups scan the list in order and return the first match, skipping null
 * slots. Each definition is normalized on Awake and on every editor change.
 */
using System.Collections.Generic;
using NorroVel.Tools;
using UnityEngine;

public sealed class EnemySupportSkillDatabase : MonoBehaviour, IAutoInjectable
{
    public const string PrefabPath = "Assets/Client/Game/Runtime/Resources/Prefabs/Data/Enemy_Skill.prefab";

    [SerializeField] private List<EnemySupportSkillDefinition> _skills = new List<EnemySupportSkillDefinition>();
    /// <summary>
    /// Set by the most recent Awake, and cleared on destroy only if it still points at this
    /// instance.
    /// </summary>
    public static EnemySupportSkillDatabase Instance { get; private set; }

    public IReadOnlyList<EnemySupportSkillDefinition> Skills => _skills;

    private void Awake()
    {
        Instance = this;
        PurrNet.UnityProxy.DontDestroyOnLoad(gameObject);
        NormalizeDefinitions();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Blank ids fail at once. The first definition with an exactly matching id wins.
    /// </summary>
    public bool TryGetDefinition(string definitionId, out EnemySupportSkillDefinition definition)
    {
        definition = null;
        if (string.IsNullOrWhiteSpace(definitionId) || _skills == null)
        {
            return false;
        }

        for (int i = 0; i < _skills.Count; i++)
        {
            EnemySupportSkillDefinition candidate = _skills[i];
            if (candidate == null || candidate.DefinitionId != definitionId)
            {
                continue;
            }

            definition = candidate;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Ids of zero or less are refused. Matching is on the wrapped skill's skillID, and the first
    /// hit wins.
    /// </summary>
    public bool TryGetSkillBySkillId(int skillId, out Game.Skill.ActiveSkillSupport skill)
    {
        skill = null;
        if (skillId <= 0 || _skills == null)
        {
            return false;
        }

        for (int i = 0; i < _skills.Count; i++)
        {
            EnemySupportSkillDefinition candidate = _skills[i];
            if (candidate?.Skill == null || candidate.Skill.skillID != skillId)
            {
                continue;
            }

            skill = candidate.Skill;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unlike TryGetDefinition, this does not reject blank ids. It returns -1 when nothing matches.
    /// </summary>
    public int GetIndex(string definitionId)
    {
        if (_skills == null)
        {
            return -1;
        }

        for (int i = 0; i < _skills.Count; i++)
        {
            EnemySupportSkillDefinition candidate = _skills[i];
            if (candidate != null && candidate.DefinitionId == definitionId)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Labels line up with list indices, so they pair with GetIndex, and null slots get a
    /// placeholder. An empty list returns a single placeholder, which is not a real skill index.
    /// </summary>
    public string[] GetDisplayNames()
    {
        if (_skills == null || _skills.Count == 0)
        {
            return new[] { "<No Skills>" };
        }

        string[] labels = new string[_skills.Count];
        for (int i = 0; i < _skills.Count; i++)
        {
            EnemySupportSkillDefinition candidate = _skills[i];
            labels[i] = candidate?.DisplayName ?? "<Missing Skill>";
        }

        return labels;
    }

    private void OnValidate()
    {
        NormalizeDefinitions();
    }

    private void NormalizeDefinitions()
    {
        if (_skills == null)
        {
            return;
        }

        for (int i = 0; i < _skills.Count; i++)
        {
            _skills[i]?.Normalize();
        }
    }
}
