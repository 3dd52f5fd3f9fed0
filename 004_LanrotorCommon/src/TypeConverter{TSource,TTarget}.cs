/*
 * Adapts a conversion delegate and an optional reverse delegate to ITypeConverter; the members are
 * explicit implementations, so callers reach them only through the interface.
 */
using Lanrotor.Common.Validation;

using System;

namespace Lanrotor.Common
{
	internal sealed class TypeConverter<TSource, TTarget> : ITypeConverter<TSource, TTarget>
	{
		private readonly Func<TSource, TTarget> _convert;
		private readonly Func<TTarget, TSource> _convertBack;

		internal TypeConverter(Func<TSource, TTarget> convert, Func<TTarget, TSource> convertBack)
		{
			_convert = convert;
			_convertBack = convertBack;
		}

		bool ITypeConverter<TSource, TTarget>.CanConvertBack => _convertBack != null;

		TTarget ITypeConverter<TSource, TTarget>.Convert(TSource source) => _convert(source);

		TSource ITypeConverter<TSource, TTarget>.ConvertBack(TTarget target)
		{
			// A converter built without convertBack throws InvalidCastException here instead of
			// calling a null delegate; CanConvertBack tells callers beforehand.
			Contract.NotNull(_convertBack, () => new InvalidCastException($"ConvertBack<{typeof(TSource)}, {typeof(TTarget)}> is not supported."));
			return _convertBack(target);
		}
	}
}
