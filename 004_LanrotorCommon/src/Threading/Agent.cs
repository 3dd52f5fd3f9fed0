/*
 * Wraps an AgentTaskDispatcher so callers can run actions on its execution context. Work is queued
 * when the caller is off that context and run inline when it is already on it. From construction
 * until Dispose or Join, the agent holds one acquired reference on the dispatcher. Exception
 * events and timer registration pass straight through to the dispatcher.
 */
using System;
using System.Runtime.CompilerServices;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Threading
{
	public sealed class Agent : IAgent, IDisposable
	{
		private readonly AgentTaskDispatcher _dispatcher;
		private bool _disposed;

		/// <summary>
		/// True only for the ContinueOnUnhandledExceptions strategy; every other strategy reports
		/// false.
		/// </summary>
		public bool IsHandlingExceptions
		{ get { return _dispatcher.Strategy == TaskExecutionStrategy.ContinueOnUnhandledExceptions; } }

		public bool IsInvokeRequired
		{ get { return _dispatcher.IsInvokeRequired; } }

		public event EventHandler<UnhandledExceptionEventArgs> UnhandledException
		{
			add { _dispatcher.UnhandledException += value; }
			remove { _dispatcher.UnhandledException -= value; }
		}

		public static Agent Create(AgentTaskDispatcher dispatcher)
		{
			Contract.ArgumentNotNull(dispatcher, nameof(dispatcher));
			return new Agent(dispatcher);
		}

		public static Agent CreateThreadBasedAgent(TaskExecutionStrategy strategy)
		{
			return new Agent(new AgentTaskDispatcherWithThread(strategy, true));
		}

		public void Join()
		{
			Dispose(true);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void InvokeAsync(Action task)
		{
			// On the dispatcher's own context the task runs synchronously, so it can finish before
			// InvokeAsync returns.
			if (IsInvokeRequired)
				_dispatcher.EnqueueTask(task);
			else
				task();
		}

		public IAsyncResult InvokeAsyncWithWaitHandle(Action task)
		{
			Contract.NotDisposed(_disposed, this);
			// The AgentTask doubles as the returned IAsyncResult. The lambda lets the same work
			// either be queued or run inline.
			var asyncResult = new AgentTask(task, this);
			Action action = () => asyncResult.ExecuteWithinAgentContext();
			if (IsInvokeRequired)
				_dispatcher.EnqueueTask(action);
			else action();
			return asyncResult;
		}

		internal void RegisterTimer(AgentTimer timer, AgentTimerDelegate timerDelegate)
		{
			_dispatcher.RegisterTimer(timer, timerDelegate);
		}

		internal void UnregisterTimer(AgentTimer timer)
		{
			_dispatcher.UnregisterTimer(timer);
		}

		private Agent(AgentTaskDispatcher dispatcher)
		{
			_dispatcher = dispatcher;
			_dispatcher.Acquire();
		}

		~Agent() { Dispose(false); }

		private void Dispose(bool disposing)
		{
			// The finalizer passes false and returns here, so only Dispose or Join release the
			// reference taken by Acquire in the constructor. The flag stops a second call from
			// releasing it twice.
			if (_disposed || !disposing) return;
			_disposed = true;
			_dispatcher.Release();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		bool IAgent.IsInvokeRequired { get { return IsInvokeRequired; } }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		void IAgent.InvokeAsync(Action task)
		{
			InvokeAsync(task);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		IAsyncResult IAgent.InvokeAsyncWithWaitHandle(Action task)
		{
			return InvokeAsyncWithWaitHandle(task);
		}

	}
}
