/*
 * Maps recipe types to a success chance and to the equipment types they fit. The chance follows
 * the type's suffix: 60 gives 0.6, 80 gives 0.8, 90 gives 0.9, and any other type gives 1.0. Armor
 * recipes fit body slots, weapon recipes fit hand slots, and decoration recipes fit jewellery.
 */
using Game.Slot.Enum;

namespace Game.Craft
{
	/// <summary>
	/// 제작식 타입별 성공 확률 / 타입별 장비 적용 가능 여부 검증.
	/// </summary>
	public static class CraftingRecipeHelper
	{
		public static float GetSuccessChance(RecipeType type)
		{
			switch (type)
			{
				case RecipeType.Armor_60:
				case RecipeType.Weapon_60:
				case RecipeType.Decoration_60:
					return 0.6f;
				case RecipeType.Armor_80:
				case RecipeType.Weapon_80:
				case RecipeType.Decoration_80:
					return 0.8f;
				case RecipeType.Armor_90:
				case RecipeType.Weapon_90:
				case RecipeType.Decoration_90:
					return 0.9f;
				// The _100 types and any unlisted type reach this default and always succeed.
				default:
					return 1.0f;
			}
		}

		public static bool IsValidForItem(RecipeType recipe, EquipmentType equipment)
		{
			switch (recipe)
			{
				case RecipeType.Armor_60:
				case RecipeType.Armor_80:
				case RecipeType.Armor_90:
				case RecipeType.Armor_100:
					switch (equipment)
					{
						case EquipmentType.Armor:
						case EquipmentType.Shoulder:
						case EquipmentType.Gloves:
						case EquipmentType.Belt:
						// Bracelet is also accepted by decoration recipes, so both families can
						// apply to it.
						case EquipmentType.Bracelet:
						case EquipmentType.Shoes:
						case EquipmentType.Head_Gear:
							return true;
						default:
							return false;
					}
				case RecipeType.Weapon_60:
				case RecipeType.Weapon_80:
				case RecipeType.Weapon_90:
				case RecipeType.Weapon_100:
					return equipment == EquipmentType.Left_Hand
					       || equipment == EquipmentType.Right_Hand
					       || equipment == EquipmentType.Two_Hand;
				case RecipeType.Decoration_60:
				case RecipeType.Decoration_80:
				case RecipeType.Decoration_90:
				case RecipeType.Decoration_100:
					return equipment == EquipmentType.Ring
					       || equipment == EquipmentType.Necklace
					       || equipment == EquipmentType.Bracelet;
				// Recipe types outside the three families fit no equipment.
				default:
					return false;
			}
		}
	}
}
