using Enemy.EnemyHelper;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PurrNet;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Enemy.EnemyHelper.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static partial class Enemy_EnemyHelper_MoveAroundBehavior_Serializer
	{
		/// <summary>
		/// Registers full and delta packers for MoveAroundBehavior; the bodies are in the other
		/// partial part.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<MoveAroundBehavior>.RegisterWriter(Write);
			var deltaWriteAction = (DeltaWriteFunc<MoveAroundBehavior>)WriteDelta;

			DeltaPacker<MoveAroundBehavior>.RegisterWriter(deltaWriteAction);
			// Both delta packers share the same writer delegate.
			NativeDeltaPacker<MoveAroundBehavior>.RegisterWriter(deltaWriteAction);

			Packer<MoveAroundBehavior>.RegisterReader(Read);
			var deltaReadFunc = (DeltaReadFunc<MoveAroundBehavior>)ReadDelta;

			DeltaPacker<MoveAroundBehavior>.RegisterReader(deltaReadFunc);
			NativeDeltaPacker<MoveAroundBehavior>.RegisterReader(deltaReadFunc);
		}
	}
}
