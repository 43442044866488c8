using Game.Locations;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Locations.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Game_Locations_TeleportType_Serializer
	{
		/// <summary>
		/// Packers for TeleportType; the shared delegates keep managed and native delta encoding
		/// identical.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<TeleportType>.RegisterWriter(Write);
			DeltaWriteFunc<TeleportType> item = WriteDelta;
			DeltaPacker<TeleportType>.RegisterWriter(item);
			NativeDeltaPacker<TeleportType>.RegisterWriter(item);
			Packer<TeleportType>.RegisterReader(Read);
			DeltaReadFunc<TeleportType> item2 = ReadDelta;
			DeltaPacker<TeleportType>.RegisterReader(item2);
			// No copy or equality override is registered for this enum.
			NativeDeltaPacker<TeleportType>.RegisterReader(item2);
		}
	}
}
