/*
 * Presents another matrix under a new layer as an NxN matrix in which each target holds at most
 * one source. Subclasses decide how requested connection changes are rewritten before they reach
 * the wrapped matrix. The constructor subscribes to the wrapped matrix's Committed event and
 * builds a proxy of adapter-owned sources, targets and connections that shares the wrapped
 * matrix's subscription manager. Outgoing requests pass through the abstract RequestConnect
 * overload, which records a pending choice on each target. Commits on the wrapped matrix are then
 * replayed here, where each target's Accept settles its source against that pending choice and
 * changed label values are copied across.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;


namespace Lanrotor.Protocol.Framework.Routing.Adapter 
{
	public abstract class MatrixAdapter : Matrix
	{
		/// <summary>
		/// The adapted matrix; subclass overrides forward their rewritten operations to it, and its
		/// commits drive this adapter's state.
		/// </summary>
		private readonly Matrix _wrappedMatrix;
		private readonly MatrixProxy<Source, Target, Connection> _proxy;

		/// <summary>
		/// Implemented by subclasses to translate incoming operations into operations on
		/// wrappedMatrix; only the public sealed RequestConnect calls it.
		/// </summary>
		protected abstract void RequestConnect(IMessageQueue queue, IEnumerable<ConnectionOperation> connections, ConnectionOperationContext context, Matrix wrappedMatrix);
		
		protected internal MatrixAdapter(INode parent, Layer layer, Matrix wrappedMatrix, String description = default) : base(parent, CreateWrappedMatrixProperties(layer, wrappedMatrix, description), wrappedMatrix.SubscriptionManager)
		{
			_wrappedMatrix = wrappedMatrix;
			// Every commit on the wrapped matrix is replayed through WrappedMatrix_Committed,
			// which keeps targets and labels in step with it.
			_wrappedMatrix.Committed += WrappedMatrix_Committed;
			
			// Linear wrapped matrices are mirrored by count, and each new source and target is
			// seeded with the wrapped signal's label when it is known; non-linear ones reuse the
			// wrapped index sets and start without copied labels.
			if (_wrappedMatrix.Properties.AddressMode == MatrixAddressMode.Linear)
				_proxy =
					MatrixProxyFactory
						.Create<Source, Target, Connection>(Properties.SourceCount, Properties.TargetCount)
						.With((matrix, index) => { return AddOrUpdateLabel(new Source(matrix, index), i => _wrappedMatrix.GetSource(i)); })
						.With((matrix, index) => { return AddOrUpdateLabel(new Target(matrix, index), i => _wrappedMatrix.GetTarget(i)); })
						.With((matrix, source, target) => { return new Connection(matrix, source, target); })
						.With(_wrappedMatrix.SubscriptionManager)
						.Create(this);
			else
				_proxy =
					MatrixProxyFactory
						.Create<Source, Target, Connection>(wrappedMatrix.SourceIndices, wrappedMatrix.TargetIndices)
						.With((matrix, index) => { return new Source(matrix, index); })
						.With((matrix, index) => { return new Target(matrix, index); })
						.With((matrix, source, target) => { return new Connection(matrix, source, target); })
						.With(_wrappedMatrix.SubscriptionManager)
						.Create(this);
		}

		/// <summary>
		/// Copies the address mode and the counts from the wrapped matrix but fixes the type to
		/// NxN; a null wrappedMatrix is rejected by Contract.ArgumentNotNull.
		/// </summary>
		protected static MatrixProperties CreateWrappedMatrixProperties(Layer layer, Matrix wrappedMatrix, String description = default)
		{
			Contract.ArgumentNotNull(wrappedMatrix, nameof(wrappedMatrix));

			return new MatrixProperties(layer, MatrixType.NxN, wrappedMatrix.Properties.AddressMode, wrappedMatrix.Properties.TargetCount, wrappedMatrix.Properties.SourceCount, description);
		}

		protected Target GetTargetWithType(Int32 index)
		{
			return _proxy.GetTarget(index);
		}

		protected Source GetSourceWithType(Int32 index)
		{
			return _proxy.GetSource(index);
		}

		/// <summary>
		/// An explicit description wins; otherwise the wrapped description, or "Layer NN" from the
		/// zero-padded layer index, is followed by the bracketed suffix, e.g. no descriptions,
		/// layer index 3 and suffix "Exclusive" give "Layer 03 [Exclusive]".
		/// </summary>
		protected static String MatrixDescription(MatrixProperties properties, String suffix, String description)
		{
			return description ?? $"{properties.Description ?? $"Layer {properties.Layer.Index:D2}"} [{suffix}]";
		}

		#region Matrix (Override | Proxy)

		protected sealed override IMatrixProxy Proxy => _proxy;

		/// <summary>
		/// Sealed so that every request goes through the subclass translation together with the
		/// wrapped matrix.
		/// </summary>
		public sealed override void RequestConnect(IMessageQueue queue, IEnumerable<ConnectionOperation> connections, ConnectionOperationContext context)
		{
			RequestConnect(queue, connections, context, _wrappedMatrix);
		}

		#endregion

		#region Label(s)

		/// <summary>
		/// Looks up the wrapped signal with the same index and copies its label value onto the new
		/// signal.
		/// </summary>
		private T AddOrUpdateLabel<T>(T signal, Func<Int32, Signal> getWrappedSignal) where T : Signal
		{
			return AddOrUpdateLabel(signal, getWrappedSignal(signal.Index));
		}

		private T AddOrUpdateLabel<T>(T signal, Signal wrappedSignal) where T : Signal
		{
			// A null or label-unknown wrapped signal leaves the label untouched; the signal is
			// returned either way so the call can be used inline in the proxy factories.
			if (wrappedSignal?.IsLabelKnown == true) signal.Label.Value = wrappedSignal.Label.Value;
			return signal;
		}

		#endregion

		private void WrappedMatrix_Committed(Object sender, MatrixCommittedEventArgs e)
		{
			var dirty = e.Matrix.GetDirtyState(false);

			// All target and label updates from one commit run inside a single Transaction on this
			// adapter.
			using (new Transaction(this))
			{
				// Handle the connection operations.
				foreach (var operation in dirty.ConnectionOperations)
				{
					// Each reported target settles its single source from the reported sources
					// through Accept, which also clears the pending choice left by RequestConnect.
					GetTargetWithType(operation.Target).Accept(operation.Sources.AsArray());
				}
				// Update the labels only.
				foreach (var signal in dirty.Sources)
				{
					// Only label value changes are copied; other label changes are ignored.
					if (signal.IsLabelKnown && signal.Label.IsDirty && (signal.Label.DirtyFlags & Property.Value) != 0)
					{
						AddOrUpdateLabel(GetSourceWithType(signal.Index), signal);
					}
				}
				// Update the labels only.
				foreach (var signal in dirty.Targets)
				{
					if (signal.IsLabelKnown && signal.Label.IsDirty && (signal.Label.DirtyFlags & Property.Value) != 0)
					{
						AddOrUpdateLabel(GetTargetWithType(signal.Index), signal);
					}
				}
			}
		}

		#region Source | Target | Connection (Private Class(es))

		protected sealed class Source : Routing.Source
		{
			public Source(Matrix matrix, Int32 index) : base(index, signal => Routing.Label.Create(signal)) { Matrix = matrix; }

			protected sealed override Matrix Matrix { get; }
		}

		protected sealed class Target : Routing.Target
		{
			/// <summary>
			/// _source is the source last accepted from a commit; _pending is the source chosen by
			/// the latest request, and is null both for a requested disconnect and when nothing is
			/// pending.
			/// </summary>
			private Int32? _source;
			private Int32? _pending;

			public Target(Matrix matrix, Int32 index) : base(index, signal => Routing.Label.Create(signal)) { Matrix = matrix; }

			public Int32? Source => _source;

			public Int32? Pending => _pending;

			public void MarkPendingWith(Int32 source)
			{
				_pending = source;
			}

			public void MarkPendingWithDisconnect()
			{
				_pending = null;
			}

			/// <summary>
			/// Settles the single source from a committed source list, preferring the pending
			/// choice, then the current source, then the first entry, and finally clears the
			/// pending choice and records the change.
			/// </summary>
			public void Accept(Int32[] sources)
			{
				// A null or empty list means the wrapped matrix disconnected the target, whatever
				// was pending.
				if (sources == null || sources.IsNullOrEmpty())
				{
					_source = null;
				}
				else if (HasPendingValue)
				{
					// For example, with sources [3, 5] and pending 5, IndexOfOrDefault finds index
					// 1, so the source becomes 5.
					_source = sources[sources.IndexOfOrDefault(_pending.Value)];
				}
				else if (!_source.HasValue)
				{
					// With no current source and nothing pending, the first committed source is
					// taken.
					_source = sources[0];
				}
				else if (_source.HasValue)
				{
					// Otherwise the current source is looked up again in the committed list.
					_source = sources[sources.IndexOfOrDefault(_source.Value)];
				}

				// Clearing the pending choice stops an old request from steering the next commit.
				_pending = null;

				// Queues a TargetOperationState for this target and marks this adapter dirty.
				MarkSourcesDirty();
			}

			public override IEnumerable<Int32> Sources
			{
				get
				{
					// Yields zero or one index, never more.
					if (_source.HasValue) yield return _source.Value;
				}
			}

			protected sealed override Matrix Matrix { get; }

			private Boolean HasPendingValue => _pending.HasValue;
		}

		protected sealed class Connection : Routing.Connection
		{
			public Connection(Matrix parent, Int32 source, Int32 target) : base(source, target)
			{
				Matrix = parent;
			}

			protected sealed override Matrix Matrix { get; }
		}

		#endregion
	}
}
