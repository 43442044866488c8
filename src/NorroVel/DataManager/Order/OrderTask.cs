/*
 * Queues data load and save tasks per provider and runs only a few at a time for each provider.
 * Builders from GetOrderTaskBuilder and GetOrderTaskBuilderProtobuf hand each built task to
 * OrderTaskInfo. OrderTaskInfo merges the order into an equal task that is queued or active, or
 * else queues it and calls ProcessTask. ProcessTask moves the highest-priority queued task into
 * the active set, takes a slot and starts it. When the task raises OnEnded, OnTaskEnded frees the
 * slot and pulls the next task. AOrderTaskInfo is the shared base that holds provider, path,
 * priority, optional server settings and the end event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorroVel.DataManager.Order.Tasks;
using Google.Protobuf;
using UnityEngine;

namespace NorroVel.DataManager.Order
{
	/// <summary>
	/// Base for all order tasks. Subclasses supply Start, Merge and CallCancel, and must call
	/// CallEnded when done so that OrderTask releases the slot.
	/// </summary>
	public abstract class AOrderTaskInfo<T> : IOrderTaskInfo
	{
		public OrderTaskProvider Provider { get; }
		public int Priority { get; }
		public string Path => _path;

		protected readonly string _path;

		/// <summary>
		/// Set only through SetServerParams and SetServerControl, which ignore null, so a value
		/// already set is kept.
		/// </summary>
		protected Provider.ServerRequestParams ServerRequestParams { get; set; }
		protected Provider.ServerRequestControl ServerRequestControl { get; set; }

		protected AOrderTaskInfo(OrderTaskProvider provider, string path, int priority)
		{
			Provider = provider;
			Priority = priority;
			_path = path;
		}

		public event Action<IOrderTaskInfo> OnEnded;

		public abstract void Merge(IOrderTaskInfo task);

		public abstract void CallCancel();

		protected void CallEnded()
		{
			OnEnded?.Invoke(this);
		}

		public abstract Cysharp.Threading.Tasks.UniTaskVoid Start();

		public void SetServerParams(Provider.ServerRequestParams serverRequestParams)
		{
			if (serverRequestParams == null)
			{
				return;
			}

			ServerRequestParams = serverRequestParams;
		}

		public void SetServerControl(Provider.ServerRequestControl serverRequestControl)
		{
			if (serverRequestControl == null)
			{
				return;
			}

			ServerRequestControl = serverRequestControl;
		}
	}

	public class OrderTask
	{
		private const byte MAX_TASK_COUNT_FILES = 2;
		private const byte MAX_TASK_COUNT_SERVER = 3;

		/// <summary>
		/// Waiting tasks per provider. A set is created up front for each of the five provider
		/// values, so they can be indexed without a missing-key check.
		/// </summary>
		private readonly Dictionary<OrderTaskProvider, HashSet<IOrderTaskInfo>> _orderTasks;
		/// <summary>
		/// Tasks that were started and have not yet ended or been cancelled.
		/// </summary>
		private readonly Dictionary<OrderTaskProvider, HashSet<IOrderTaskInfo>> _activeTasks;

		/// <summary>
		/// Free run slots per provider, decremented when a task starts and incremented when it
		/// ends.
		/// </summary>
		private readonly Dictionary<OrderTaskProvider, byte> _tasksLeft;

		public OrderTask()
		{
			_orderTasks = new Dictionary<OrderTaskProvider, HashSet<IOrderTaskInfo>>()
			{
				{ OrderTaskProvider.Files, new HashSet<IOrderTaskInfo>() },
				{ OrderTaskProvider.Server, new HashSet<IOrderTaskInfo>() },
				{ OrderTaskProvider.Resources, new HashSet<IOrderTaskInfo>() },
				{ OrderTaskProvider.StreamingAssets, new HashSet<IOrderTaskInfo>() },
				{ OrderTaskProvider.ServersAll, new HashSet<IOrderTaskInfo>() },
			};
			_activeTasks = new Dictionary<OrderTaskProvider, HashSet<IOrderTaskInfo>>()
			{
				{ OrderTaskProvider.Files, new HashSet<IOrderTaskInfo>() },
				{ OrderTaskProvider.Server, new HashSet<IOrderTaskInfo>() },
				{ OrderTaskProvider.Resources, new HashSet<IOrderTaskInfo>() },
				{ OrderTaskProvider.StreamingAssets, new HashSet<IOrderTaskInfo>() },
				{ OrderTaskProvider.ServersAll, new HashSet<IOrderTaskInfo>() },
			};

			// Files, Server, Resources and StreamingAssets all start with MAX_TASK_COUNT_FILES (2)
			// slots; only ServersAll starts with MAX_TASK_COUNT_SERVER (3).
			_tasksLeft = new Dictionary<OrderTaskProvider, byte>()
			{
				{ OrderTaskProvider.Files, MAX_TASK_COUNT_FILES },
				{ OrderTaskProvider.Server, MAX_TASK_COUNT_FILES },
				{ OrderTaskProvider.Resources, MAX_TASK_COUNT_FILES },
				{ OrderTaskProvider.StreamingAssets, MAX_TASK_COUNT_FILES },
				{ OrderTaskProvider.ServersAll, MAX_TASK_COUNT_SERVER },
			};
		}

		public OrderTaskBuilder<T> GetOrderTaskBuilder<T>(OrderTaskProvider provider, OrderTaskResultDataType dataType, string path, int priority = 0)
		{
			// OrderTaskInfo is passed as the callback, so BuildAndOrder delivers the built task
			// into this queue.
			return new OrderTaskBuilder<T>(OrderTaskInfo, provider, dataType, path, priority);
		}

		public OrderTaskBuilderProtobuf<T> GetOrderTaskBuilderProtobuf<T>(OrderTaskProvider provider, MessageParser<T> parser, string path, int priority = 0)
			where T : IMessage<T>
		{
			return new OrderTaskBuilderProtobuf<T>(OrderTaskInfo, parser, provider, path, priority);
		}

		public void CancelTask(OrderTaskProvider provider, string path)
		{
			// A FakeOrderTaskInfo carrying only provider and path serves as the key for both
			// lookups below.
			var tempTask = new FakeOrderTaskInfo(provider, path);

			if (_orderTasks[provider].TryGetValue(tempTask, out var orderedTask))
			{
				// A queued task is dropped and cancelled. It never held a slot, so no ProcessTask
				// call is needed.
				_orderTasks[orderedTask.Provider].Remove(orderedTask);
				orderedTask.CallCancel();
				return;
			}

			if (_activeTasks[provider].TryGetValue(tempTask, out var activeTask))
			{
				// An active task is cancelled and then ended here directly, which frees its slot
				// and starts the next queued task.
				activeTask.CallCancel();
				OnTaskEnded(activeTask);
				return;
			}
		}

		/// <summary>
		/// Task equality decides merging. For load tasks it is path plus provider, so a second
		/// order for the same path adds its callback to the existing task instead of running again.
		/// </summary>
		private void OrderTaskInfo(OrderTaskProvider provider, IOrderTaskInfo task)
		{
			if (_orderTasks[provider].TryGetValue(task, out var orderedTask))
			{
				orderedTask.Merge(task);
				return;
			}

			if (_activeTasks[provider].TryGetValue(task, out var activeTask))
			{
				activeTask.Merge(task);
				return;
			}

			_orderTasks[provider].Add(task);
			ProcessTask(provider);
		}

		private void OnTaskEnded(IOrderTaskInfo taskInfo)
		{
			taskInfo.OnEnded -= OnTaskEnded;
			_activeTasks[taskInfo.Provider].Remove(taskInfo);
			_tasksLeft[taskInfo.Provider]++;

			ProcessTask(taskInfo.Provider);
		}

		private void ProcessTask(OrderTaskProvider provider)
		{
			if (_tasksLeft[provider] <= 0 || _orderTasks[provider].Count == 0)
				return;

			// Highest Priority comes first. OrderByDescending is stable, so ties follow the set's
			// enumeration order.
			var nextTask = _orderTasks[provider]
				.OrderByDescending(b => b.Priority)
				.FirstOrDefault(c => !_activeTasks[provider].Contains(c));

			if (nextTask == null)
				return;


			// If the chosen task shares its path with a running task, nothing starts now, even if
			// a lower-priority task could run. It waits until a task ends and ProcessTask runs
			// again.
			if (_activeTasks[provider].Any(a => a.Path == nextTask.Path))
				return;

			_orderTasks[provider].Remove(nextTask);
			_activeTasks[provider].Add(nextTask);
			_tasksLeft[provider]--;

			// Subscribing before Start means an end raised during Start is still seen. Only one
			// task starts per call, so each freed slot pulls one task.
			nextTask.OnEnded += OnTaskEnded;
			nextTask.Start();
		}
	}
}
