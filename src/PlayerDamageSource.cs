/// <summary>
/// Byte-backed damage origin for a player, with Unknown at 0 as the default.
/// </summary>
public enum PlayerDamageSource : byte
{
    Unknown,
    Environment,
    Enemy,
    Player,
    StatusEffect
}
