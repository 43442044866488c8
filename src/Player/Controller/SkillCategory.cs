/*
 * Enumerates the categories a skill can belong to, with None as the default value zero.
 */
using Player.Controller.PlayerAnimation;
using UnityEngine;
using VContainer;
using Player.Controller.PlayerAnimation.Command;
using Server.Party;

namespace Player.Controller
{
    public enum SkillCategory
    {
        None,
        Support,
        Active,
        Passive,
        Command
    }
}
