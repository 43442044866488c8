/*
 * Serializable system skill record with a string ID, a display name and an ActiveSkillSupport;
 * Normalize fills blank fields from the skill.
 */
using System;
using Game.Skill;
using UnityEngine;

[Serializable]
public sealed class SystemSkillDefinition
{
    [SerializeField] private string _definitionId = string.Empty;
    [SerializeField] private string _displayName = string.Empty;
    [SerializeField] private ActiveSkillSupport _skill = new ActiveSkillSupport();

    public string DefinitionId => _definitionId;
    public string DisplayName => !string.IsNullOrWhiteSpace(_displayName)
        ? _displayName
        : _skill?.skillName ?? "System Skill";
    public ActiveSkillSupport Skill => _skill;

    public void Normalize()
    {
        if (_skill == null)
            _skill = new ActiveSkillSupport();

        if (string.IsNullOrWhiteSpace(_displayName))
            _displayName = string.IsNullOrWhiteSpace(_skill.skillName) ? _definitionId : _skill.skillName;

        // The name is filled first, so with skillID 0 and skillName "Stun" both the name and the
        // ID become "Stun"; skillID 12 gives "system_skill_12".
        if (string.IsNullOrWhiteSpace(_definitionId))
            _definitionId = _skill.skillID > 0 ? $"system_skill_{_skill.skillID}" : _displayName;
    }
}
