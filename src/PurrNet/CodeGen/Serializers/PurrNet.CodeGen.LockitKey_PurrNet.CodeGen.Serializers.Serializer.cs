using PurrNet;
using UnityEngine;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static partial class LockitKey_Serializer
	{
		/// <summary>
		/// The key type lives in the global namespace, hence the global:: prefix on every packer
		/// call below.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<global::LockitKey>.RegisterWriter(Write);
			var deltaWriteAction = (DeltaWriteFunc<global::LockitKey>)WriteDelta;

			DeltaPacker<global::LockitKey>.RegisterWriter(deltaWriteAction);
			// Both delta packers share one writer so a key sent on either path decodes the same
			// way.
			NativeDeltaPacker<global::LockitKey>.RegisterWriter(deltaWriteAction);

			Packer<global::LockitKey>.RegisterReader(Read);
			var deltaReadFunc = (DeltaReadFunc<global::LockitKey>)ReadDelta;

			DeltaPacker<global::LockitKey>.RegisterReader(deltaReadFunc);
			NativeDeltaPacker<global::LockitKey>.RegisterReader(deltaReadFunc);
		}
	}
}
