using Enemy.EnemyHelper;
using PurrNet.Pooling;
using PurrNet.Packing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PurrNet;
using UnityEngine.Scripting;

namespace Enemy.EnemyHelper.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static partial class Enemy_EnemyHelper_EnemyNature_Serializer
	{
		/// <summary>
		/// Registers full and delta packers for EnemyNature; the methods live in the other partial
		/// part.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<EnemyNature>.RegisterWriter(Write);
			var deltaWriteAction = (DeltaWriteFunc<EnemyNature>)WriteDelta;

			DeltaPacker<EnemyNature>.RegisterWriter(deltaWriteAction);
			// Both delta packers share one writer so their output matches.
			NativeDeltaPacker<EnemyNature>.RegisterWriter(deltaWriteAction);

			Packer<EnemyNature>.RegisterReader(Read);
			var deltaReadFunc = (DeltaReadFunc<EnemyNature>)ReadDelta;

			DeltaPacker<EnemyNature>.RegisterReader(deltaReadFunc);
			NativeDeltaPacker<EnemyNature>.RegisterReader(deltaReadFunc);
		}
	}
}
