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
	public static partial class Enemy_EnemyHelper_EnemyBehavior_Serializer
	{
		/// <summary>
		/// Registers full and delta packers for EnemyBehavior; the bodies are in the other partial
		/// part.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<EnemyBehavior>.RegisterWriter(Write);
			var deltaWriteAction = (DeltaWriteFunc<EnemyBehavior>)WriteDelta;

			DeltaPacker<EnemyBehavior>.RegisterWriter(deltaWriteAction);
			// Both delta packers get the same writer delegate.
			NativeDeltaPacker<EnemyBehavior>.RegisterWriter(deltaWriteAction);

			Packer<EnemyBehavior>.RegisterReader(Read);
			var deltaReadFunc = (DeltaReadFunc<EnemyBehavior>)ReadDelta;

			DeltaPacker<EnemyBehavior>.RegisterReader(deltaReadFunc);
			NativeDeltaPacker<EnemyBehavior>.RegisterReader(deltaReadFunc);
		}
	}
}
