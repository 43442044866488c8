/*
 * Moves a SessionAuthenticationPayload through a BitPacker, either whole or as a delta against an
 * earlier payload, and registers the routines for that type. The fields go as clientVersion,
 * sessionToken, heroId and contentVersion. The last one is packed through
 * Packer<ContentReleaseId>, so its layout comes from whatever writer is registered for that type.
 * WriteDelta frames the field deltas with one flag bit that it rolls back when nothing differs,
 * and ReadDelta branches on that bit.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Authentication.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Authentication_SessionAuthenticationPayload_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, SessionAuthenticationPayload value)
		{
			// The fields in declaration order; the readers keep that order.
			Packer<string>.Write(stream, value.clientVersion);
			Packer<string>.Write(stream, value.sessionToken);
			Packer<int>.Write(stream, value.heroId);
			Packer<global::Authentication.ContentReleaseId>.Write(stream, value.contentVersion);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref SessionAuthenticationPayload value)
		{
			// Reads must match Write one for one: reading heroId before sessionToken, say, would
			// put string bits into the int.
			Packer<string>.Read(stream, ref value.clientVersion);
			Packer<string>.Read(stream, ref value.sessionToken);
			Packer<int>.Read(stream, ref value.heroId);
			Packer<global::Authentication.ContentReleaseId>.Read(stream, ref value.contentVersion);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, SessionAuthenticationPayload oldValue, SessionAuthenticationPayload value)
		{
			// The flag bit goes down first and stays set while the fields are written; its index
			// lets the no-change path clear it.
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = default;
			// Each field writer reports whether its field differs; |= keeps calling them all, so
			// once the flag stays set the stream carries all four field deltas.
			changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.clientVersion, value.clientVersion);
			changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.sessionToken, value.sessionToken);
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.heroId, value.heroId);
			changed |= DeltaPacker<global::Authentication.ContentReleaseId>.WriteFunc(stream, oldValue.contentVersion, value.contentVersion);
			// Nothing changed: only the cleared bit stays.
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, SessionAuthenticationPayload oldValue, ref SessionAuthenticationPayload value)
		{
			// Example: only heroId changed, so the bit is 1 and all four ReadFuncs run, each given
			// the old field as its baseline.
			if (stream.ReadBit())
			{
				DeltaPacker<string>.ReadFunc(stream, oldValue.clientVersion, ref value.clientVersion);
				DeltaPacker<string>.ReadFunc(stream, oldValue.sessionToken, ref value.sessionToken);
				DeltaPacker<int>.ReadFunc(stream, oldValue.heroId, ref value.heroId);
				DeltaPacker<global::Authentication.ContentReleaseId>.ReadFunc(stream, oldValue.contentVersion, ref value.contentVersion);
			}
			else
			{
				// Unchanged: a copy of the old value, sharing nothing with it.
				value = Packer.Copy(ref oldValue);
			}
		}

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
			PurrEquality.Override<SessionAuthenticationPayload>();
		}
	}
}
