using PurrNet;
using System.Runtime.CompilerServices;
using UnityEngine;
using System.Runtime.InteropServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static partial class ControlAnimationState_Serializer
	{
		/// <summary>
		/// Registers full and delta packers for ControlAnimationState, which is in the global
		/// namespace.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<global::ControlAnimationState>.RegisterWriter(Write);
			var deltaWriteAction = (DeltaWriteFunc<global::ControlAnimationState>)WriteDelta;

			DeltaPacker<global::ControlAnimationState>.RegisterWriter(deltaWriteAction);
			// One delegate shared by both delta packers keeps their encodings identical.
			NativeDeltaPacker<global::ControlAnimationState>.RegisterWriter(deltaWriteAction);

			Packer<global::ControlAnimationState>.RegisterReader(Read);
			var deltaReadFunc = (DeltaReadFunc<global::ControlAnimationState>)ReadDelta;

			DeltaPacker<global::ControlAnimationState>.RegisterReader(deltaReadFunc);
			NativeDeltaPacker<global::ControlAnimationState>.RegisterReader(deltaReadFunc);
		}
	}
}
