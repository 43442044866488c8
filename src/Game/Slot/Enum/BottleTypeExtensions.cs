/*
 * Maps Antidote and Bandage to the effect ids they clear, returns null for other bottles, and sets
 * a 10-second cleanse cooldown.
 */
namespace Game.Slot.Enum
{
	/// <summary>
	/// 물약 타입별 해제 효과 조회.
	/// </summary>
	public static class BottleTypeExtensions
	{
		public const double CLEANSE_COOLDOWN_SECONDS = 10d;

		public static string GetCleansedEffectId(this BottleType bottleType)
		{
			switch (bottleType)
			{
				case BottleType.Antidote:
					return "skill_92001";
				case BottleType.Bandage:
					return "skill_92000";
				default:
					return null;
			}
		}
	}
}
