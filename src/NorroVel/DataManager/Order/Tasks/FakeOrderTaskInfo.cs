/*
 * Key-only task carrying provider and path with priority 0, built by OrderTask.CancelTask for set
 * lookups; its Start, Merge and CallCancel all throw NotImplementedException.
 */
using System;
using Cysharp.Threading.Tasks;
namespace NorroVel.DataManager.Order.Tasks
{
	public class FakeOrderTaskInfo : AOrderTaskInfo<string>
	{
		public FakeOrderTaskInfo(OrderTaskProvider provider, string path) : base(provider, path, 0)
		{
		}

		public override UniTaskVoid Start()
		{
			throw new NotImplementedException();
		}

		public override void Merge(IOrderTaskInfo task)
		{
			throw new NotImplementedException();
		}

		public override void CallCancel()
		{
			throw new NotImplementedException();
		}
	}
}
