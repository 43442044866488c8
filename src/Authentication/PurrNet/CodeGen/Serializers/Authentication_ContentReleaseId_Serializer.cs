using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Authentication.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Authentication_ContentReleaseId_Serializer
	{
		/// <summary>
		/// Packers for ContentReleaseId; the writer and reader registrations must stay paired so
		/// both sides read what the other writes.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<ContentReleaseId>.RegisterWriter(Write);
			DeltaWriteFunc<ContentReleaseId> item = WriteDelta;
			DeltaPacker<ContentReleaseId>.RegisterWriter(item);
			NativeDeltaPacker<ContentReleaseId>.RegisterWriter(item);
			Packer<ContentReleaseId>.RegisterReader(Read);
			// Both delta packers share this reader delegate.
			DeltaReadFunc<ContentReleaseId> item2 = ReadDelta;
			DeltaPacker<ContentReleaseId>.RegisterReader(item2);
			NativeDeltaPacker<ContentReleaseId>.RegisterReader(item2);
			PurrEquality.Override<ContentReleaseId>();
		}
	}
}
