/*
 * Serializable database record that pairs a string ID and display name with one ActiveSkillSupport
 * configuration for enemies. Normalize fills blank fields from the skill itself, and PurrEquals
 * lets PurrNet compare records by ID, name and skill.
 */
using System;
using Game.Skill;
using PurrNet.Packing;
using UnityEngine;

[Serializable]
public sealed class EnemySupportSkillDefinition : IPurrEquatable<EnemySupportSkillDefinition>
{
    [Tooltip("Уникальный строковый ID enemy support-скилла в общей базе.")]
    [SerializeField] private string _definitionId = string.Empty;
    [Tooltip("Отображаемое имя записи в базе enemy support skills.")]
    [SerializeField] private string _displayName = string.Empty;
    [Tooltip("Полное описание и настройки support-скилла, которыми смогут пользоваться мобы.")]
    [SerializeField] private ActiveSkillSupport _skill = new ActiveSkillSupport();

    public string DefinitionId => _definitionId;
    /// <summary>
    /// Falls back to the literal only when _skill or its skillName is null; an empty skillName is
    /// returned as is.
    /// </summary>
    public string DisplayName => !string.IsNullOrWhiteSpace(_displayName)
        ? _displayName
        : _skill?.skillName ?? "Enemy Support Skill";
    public ActiveSkillSupport Skill => _skill;

    public void Normalize()
    {
        if (_skill == null)
            _skill = new ActiveSkillSupport();

        // Recomputed on every call and done first, so the ID fallback below can use it.
        _skill.effectId = SupportSkillEffectBuilder.BuildEffectId(_skill);

        if (string.IsNullOrWhiteSpace(_displayName))
            _displayName = string.IsNullOrWhiteSpace(_skill.skillName) ? _definitionId : _skill.skillName;

        // Example: a blank ID, an empty effectId and skillID -3 give "enemy_skill_0" because of
        // Mathf.Max.
        if (string.IsNullOrWhiteSpace(_definitionId))
        {
            _definitionId = string.IsNullOrWhiteSpace(_skill.effectId)
                ? $"enemy_skill_{Mathf.Max(0, _skill.skillID)}"
                : _skill.effectId;
        }
    }

    public bool PurrEquals(EnemySupportSkillDefinition other)
    {
        return other._definitionId == _definitionId
            && other._displayName == _displayName
            && PurrEquality<ActiveSkillSupport>.Equals(other._skill, _skill);
    }
}
