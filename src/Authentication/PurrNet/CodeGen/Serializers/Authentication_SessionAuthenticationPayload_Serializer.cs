using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Authentication.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Authentication_SessionAuthenticationPayload_Serializer
	{
		/// <summary>
		/// Registers SessionAuthenticationPayload for full and delta packing; client and server
		/// must register identical pairs or login data cannot be decoded.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<SessionAuthenticationPayload>.RegisterWriter(Write);
			DeltaWriteFunc<SessionAuthenticationPayload> item = WriteDelta;
			DeltaPacker<SessionAuthenticationPayload>.RegisterWriter(item);
			NativeDeltaPacker<SessionAuthenticationPayload>.RegisterWriter(item);
			Packer<SessionAuthenticationPayload>.RegisterReader(Read);
			DeltaReadFunc<SessionAuthenticationPayload> item2 = ReadDelta;
			DeltaPacker<SessionAuthenticationPayload>.RegisterReader(item2);
			NativeDeltaPacker<SessionAuthenticationPayload>.RegisterReader(item2);
			// Only equality is overridden, so copying keeps PurrCopy's default handling.
			PurrEquality.Override<SessionAuthenticationPayload>();
		}
	}
}
