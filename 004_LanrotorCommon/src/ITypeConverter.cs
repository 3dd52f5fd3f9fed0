/*
 * Converts between two types; CanConvertBack tells whether ConvertBack is supported.
 */
namespace Lanrotor.Common
{
    public interface ITypeConverter<TSource, TTarget>
    {
        bool CanConvertBack { get; }

        TTarget Convert(TSource source);

        TSource ConvertBack(TTarget target);
    }
}
