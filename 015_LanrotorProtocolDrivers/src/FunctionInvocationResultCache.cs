/*
 * Ordered list of invocation results for one Function. Insert appends a result and raises
 * ResultInserted. GetResults and Clone take a snapshot and can empty the list in the same call.
 */
namespace Lanrotor.Protocol.Drivers
{
	using System.Collections.Generic;
	using Lanrotor.Common.Extensions;
	using Lanrotor.Common.Validation;

	public sealed class FunctionInvocationResultCache
	{
		internal FunctionInvocationResultCache()
		{
		}

		public bool IsEmpty => _results.Count == 0;

		public event System.EventHandler<FunctionInvocationResultAddedEventArgs> ResultInserted;

		public IEnumerable<FunctionInvocationResult> GetResults(bool discard)
		{
			// The snapshot is taken before discarding, so the returned array keeps the results
			// that were cleared.
			var results = _results.ToArray();
			if (discard)
			{
				_results.Clear();
			}
			return results;
		}

		public FunctionInvocationResultCache Clone(bool discard)
		{
			// The clone copies the entries into its own list, so clearing this cache does not
			// empty it. The clone starts with no ResultInserted handlers.
			var cache = new FunctionInvocationResultCache(_results);
			if (discard)
			{
				_results.Clear();
			}
			return cache;
		}

		internal long Insert(FunctionInvocationResult result)
		{
			Contract.ArgumentNotNull(result, nameof(result));
			_results.Add(result);
			this.ResultInserted.Raise(this, new FunctionInvocationResultAddedEventArgs(result));
			// The count after the add is what lets Function detect the first result.
			return _results.Count;
		}

		internal void Clear()
		{
			_results.Clear();
		}

		private FunctionInvocationResultCache(IEnumerable<FunctionInvocationResult> results)
		{
			_results.AddRange(results);
		}

		private readonly List<FunctionInvocationResult> _results = new List<FunctionInvocationResult>();
	}
}
