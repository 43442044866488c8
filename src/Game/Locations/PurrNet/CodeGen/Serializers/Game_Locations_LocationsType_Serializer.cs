using Game.Locations;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Locations.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Game_Locations_LocationsType_Serializer
	{
		/// <summary>
		/// Registers LocationsType for full, delta and native delta packing, writers paired with
		/// readers.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<LocationsType>.RegisterWriter(Write);
			DeltaWriteFunc<LocationsType> item = WriteDelta;
			DeltaPacker<LocationsType>.RegisterWriter(item);
			NativeDeltaPacker<LocationsType>.RegisterWriter(item);
			Packer<LocationsType>.RegisterReader(Read);
			DeltaReadFunc<LocationsType> item2 = ReadDelta;
			DeltaPacker<LocationsType>.RegisterReader(item2);
			// No copy or equality override is registered for this enum.
			NativeDeltaPacker<LocationsType>.RegisterReader(item2);
		}
	}
}
