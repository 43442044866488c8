/*
 * Delta-serializes ChatWireText for PurrNet through its single string field Value. It writes a
 * flag bit and, if that string differs, the string delta after it. Registration sets the delta and
 * native delta packers and calls PurrEquality.Override for the type.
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
	public static class Game_Chat_ChatWireText_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, ChatWireText oldValue, ChatWireText value)
		{
			var changedStartedPos = stream.AdvanceOneBitAndSet();

			var changed = false;
			changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.Value, value.Value);
			
			if (!changed)
			{
				// With no change the flag is cleared; ReadDelta then reads only that bit and takes
				// oldValue whole.
				stream.ResetFlagAtAndMovePosition(changedStartedPos);
				return false;
			}

			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, ChatWireText oldValue, ref ChatWireText value)
		{
			var changed = stream.ReadBit();
			if (changed)
			{
				// Only Value is filled in here; the rest of value is left as the caller passed it.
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
			var deltaWriteAction = (DeltaWriteFunc<ChatWireText>)WriteDelta;

			DeltaPacker<ChatWireText>.RegisterWriter(deltaWriteAction);
			NativeDeltaPacker<ChatWireText>.RegisterWriter(deltaWriteAction);

			var deltaReadFunc = (DeltaReadFunc<ChatWireText>)ReadDelta;

			DeltaPacker<ChatWireText>.RegisterReader(deltaReadFunc);
			NativeDeltaPacker<ChatWireText>.RegisterReader(deltaReadFunc);
			PurrEquality.Override<ChatWireText>();
		}
	}
}
