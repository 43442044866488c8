/// <summary>
/// Byte-backed trade restriction kinds; Tradable is 0, so it is the default.
/// </summary>
public enum ItemTradeRestriction : byte
{
	Tradable,
	AccountBound,
	Quest
}
