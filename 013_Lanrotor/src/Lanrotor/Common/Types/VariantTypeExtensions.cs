namespace Lanrotor.Common.Types
{
    public static class VariantTypeExtensions
    {
        /// <summary>
        /// True for Int32 and Int64.
        /// </summary>
        public static bool IsInteger(this VariantType type)
        {
            return type == VariantType.Int32 || type == VariantType.Int64;
        }

        /// <summary>
        /// True for Single and Double.
        /// </summary>
        public static bool IsReal(this VariantType type)
        {
            return type == VariantType.Single || type == VariantType.Double;
        }
    }
}
