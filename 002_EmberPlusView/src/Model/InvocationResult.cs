/*
 * Wraps the outcome of one invocation; a missing identifier becomes 0, a missing success flag
 * becomes false, and the result properties are kept as given.
 */
using System.Collections.Generic;
using Lanrotor.Common.Aop.ComponentModel;

namespace EmberPlusView.Model
{
	[NotifyPropertyChanged]
	internal sealed class InvocationResult : NotifyPropertyChanged
	{
		public InvocationResult(long? identifier, bool? success, ElementProperty[] result)
		{
			Identifier = identifier ?? 0L;
			Success = success ?? false;
			Result = result;
		}

		public long Identifier { get; }

		public bool Success { get; }

		public IEnumerable<ElementProperty> Result { get; }
	}
}
