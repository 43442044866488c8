/*
 * Base for load tasks. The callbacks of merged equal orders are chained on one event, which fires
 * with the loaded value, or with default when cancelled. Equality is path plus provider, so
 * OrderTask's sets treat repeat orders of one path as the same task.
 */
using System;
using Cysharp.Threading.Tasks;
using NorroVel.DataManager.Order;

namespace NorroVel.DataManager.Order.Tasks
{
	public abstract class ALoadTaskInfo<T> : AOrderTaskInfo<T>
	{
		protected event Action<T> _onFinished;

		protected ALoadTaskInfo(OrderTaskProvider provider, string path, Action<T> onFinished, int priority) : base(provider, path, priority)
		{
			_onFinished = onFinished;
		}

		protected void CallFinish(T obj)
		{
			_onFinished?.Invoke(obj);
		}

		public override void Merge(IOrderTaskInfo task)
		{
			if (task is ALoadTaskInfo<T> loadTask)
			{
				_onFinished += loadTask._onFinished;
			}
		}

		public override void CallCancel()
		{
			// Listeners get default(T) and are then cleared, so a later finish reaches no one.
			CallFinish(default);
			_onFinished = null;
		}

		public override bool Equals(object obj)
		{
			return obj is AOrderTaskInfo<T> taskInfo && Equals(taskInfo);
		}

		protected virtual bool Equals(AOrderTaskInfo<T> other)
		{
			// Priority and callbacks don't count, so a merged repeat order keeps the first task's
			// priority.
			return _path == other.Path && Provider == other.Provider;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = (_path != null ? _path.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (int)Provider;
				return hashCode;
			}
		}
	}
}
