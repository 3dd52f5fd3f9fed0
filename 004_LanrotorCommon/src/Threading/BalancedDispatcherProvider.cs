/*
 * Hands out AgentTaskDispatchers from a shared pool. It prefers the least-referenced dispatcher
 * still under a per-dispatcher reference cap, and grows the pool through the supplied factory
 * while the pool is below a size threshold. All pool access happens under one lock. Disposal
 * empties the pool and then disposes each dispatcher outside that lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Validation;
namespace Lanrotor.Common.Threading
{
	public sealed class BalancedDispatcherProvider : IDispatcherProvider, IDisposable
	{
		private readonly Func<AgentTaskDispatcher> _createDispatcher;
		private readonly object _sync = new object();
		private readonly List<AgentTaskDispatcher> _dispatchers = new List<AgentTaskDispatcher>();
		private int _referenceCount;
		private int _threshold;
		private bool _disposed;

		public BalancedDispatcherProvider(Func<AgentTaskDispatcher> create, 
			int dispatcherCountThreshold = 8, int maximumDispatcherReferenceCount = 8)
		{	Contract.ArgumentNotNull(create, nameof(create));
			_createDispatcher = create;
			DispatcherCountThreshold = dispatcherCountThreshold;
			MaximumDispatcherReferenceCount = maximumDispatcherReferenceCount;
		}

		~BalancedDispatcherProvider() { Dispose(false); }

		public int DispatcherCountThreshold
		{
			get { return _threshold; }
			set
			{
				// Both limits accept 1 to 1024. The constructor assigns through these setters, so
				// the default of 8 and any caller values pass the same check.
				Contract.ArgumentWithinRange(value, 1, 1024, nameof(DispatcherCountThreshold));
				_threshold = value;
			}
		}

		public int MaximumDispatcherReferenceCount
		{
			get { return _referenceCount; }
			set
			{
				Contract.ArgumentWithinRange(value, 1, 1024, nameof(MaximumDispatcherReferenceCount));
				_referenceCount = value;
			}
		}

		public AgentTaskDispatcher AcquireDispatcher()
		{
			var dispatcherCount = 0;
			AgentTaskDispatcher dispatcher;
			lock (_sync)
			{
				dispatcherCount = _dispatchers.Count;
				// Picks the dispatcher with the fewest references among those below the cap. With
				// a cap of 8, dispatchers at 3, 8 and 5 yield the one at 3.
				dispatcher = _dispatchers
					.Where(d => d.ReferenceCount < MaximumDispatcherReferenceCount)
					.OrderBy(d => d.ReferenceCount)
					.FirstOrDefault();
				if (dispatcher != null) return dispatcher;
				// No pooled dispatcher has room, so a new one is created while the pool is smaller
				// than the threshold.
				if (dispatcherCount < DispatcherCountThreshold)
				{
					dispatcher = CreateAndRegisterDispatcherUnsafe();
				}
				else
				{
					// At the threshold, the least-referenced dispatcher is returned even though it
					// has reached the cap, so dispatchers are shared beyond the cap.
					dispatcher = _dispatchers.OrderBy(d => d.ReferenceCount).FirstOrDefault();
					if (dispatcher != null) return dispatcher;
					dispatcher = CreateAndRegisterDispatcherUnsafe();
					_referenceCount += 4;
				}
			}
			return dispatcher;
		}

		/// <summary>
		/// Touches the list without locking, so callers must already hold _sync.
		/// </summary>
		private AgentTaskDispatcher CreateAndRegisterDispatcherUnsafe()
		{
			var dispatcher = _createDispatcher();
			_dispatchers.Add(dispatcher);
			return dispatcher;
		}

		private void Dispose(bool disposing)
		{
			AgentTaskDispatcher[] dispatchersCopy = null; 
			if (_disposed) return;
			lock (_sync)
			{
				// Copies and clears under the lock, then disposes outside it, so dispatcher
				// shutdown never runs while _sync is held.
				dispatchersCopy = _dispatchers.ToArray();
				_disposed = true;
				_dispatchers.Clear();
			}
			foreach (var dispatcher in dispatchersCopy)
				dispatcher.Dispose();
		}

		AgentTaskDispatcher IDispatcherProvider.AcquireDispatcher()
		{
			return AcquireDispatcher();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
