/*
 * Creates ITypeConverter instances from delegates: the one-delegate form gives a one-way converter
 * whose ConvertBack throws, and the two-delegate form gives one that converts both ways. Null
 * delegates throw ArgumentNullException.
 */
using Lanrotor.Common.Validation;

using System;

namespace Lanrotor.Common
{
	public sealed class TypeConverter
	{
		public static ITypeConverter<TSource, TTarget> Create<TSource, TTarget>(Func<TSource, TTarget> convert)
		{
			Contract.ArgumentNotNull(convert, nameof(convert));
			return new TypeConverter<TSource, TTarget>(convert, null);
		}

		public static ITypeConverter<TSource, TTarget> Create<TSource, TTarget>(Func<TSource, TTarget> convert, Func<TTarget, TSource> convertBack)
		{
			Contract.ArgumentNotNull(convert, nameof(convert));
			Contract.ArgumentNotNull(convertBack, nameof(convertBack));

			return new TypeConverter<TSource, TTarget>(convert, convertBack);
		}
	}
}
