/*
 * Combat animation styles by weapon kind, plus None and Unarmed.
 */
using Game.Core;
using UnityEngine;

namespace Player.Controller.PlayerAnimation
{
	public enum CombatAnimationStyle {None, Unarmed, Sword, Staff, Dagger, Bow}
}
