/*
 * Delta-serializes ChatWireName for PurrNet by its string Value field: one flag bit, followed by
 * the string delta only when Value changed. This registration sets only delta packers, and it also
 * calls PurrEquality.Override for the type.
 */
using Game.Chat;
using System.Runtime.CompilerServices;
using UnityEngine;
using System.Runtime.InteropServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Chat.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static class Game_Chat_ChatWireName_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, ChatWireName oldValue, ChatWireName value)
		{
			var changedStartedPos = stream.AdvanceOneBitAndSet();

			var changed = false;
			// changed starts false and is OR-ed with the single field's result, so it is true only
			// if the string writer reports a difference.
			changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.Value, value.Value);
			
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedStartedPos);
				return false;
			}

			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, ChatWireName oldValue, ref ChatWireName value)
		{
			var changed = stream.ReadBit();
			if (changed)
			{
				// The string is read into value's own Value field, with the old string as the
				// delta base.
				DeltaPacker<string>.ReadFunc(stream, oldValue.Value, ref value.Value);
			}
			else
			{
				value = oldValue;
			}
		}

		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			var deltaWriteAction = (DeltaWriteFunc<ChatWireName>)WriteDelta;

			DeltaPacker<ChatWireName>.RegisterWriter(deltaWriteAction);
			NativeDeltaPacker<ChatWireName>.RegisterWriter(deltaWriteAction);

			var deltaReadFunc = (DeltaReadFunc<ChatWireName>)ReadDelta;

			DeltaPacker<ChatWireName>.RegisterReader(deltaReadFunc);
			NativeDeltaPacker<ChatWireName>.RegisterReader(deltaReadFunc);
			PurrEquality.Override<ChatWireName>();
		}
	}
}
