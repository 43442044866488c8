/// <summary>
/// Six character stat kinds, implicitly numbered 0 (Str) through 5 (Men).
/// </summary>
public enum CharacterStatType
{
	Str,
	Dex,
	Con,
	Intelligence,
	Wit,
	Men
}
