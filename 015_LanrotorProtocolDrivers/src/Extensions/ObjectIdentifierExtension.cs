/*
 * Tests whether an identifier lies exactly one level below another.
 */
namespace Lanrotor.Protocol.Drivers.Extensions
{
    using System.Runtime.CompilerServices;


    public static class ObjectIdentifierExtension
    {
        #region Methods

        public static bool IsDirectChildOf(this ObjectIdentifier other, ObjectIdentifier parent)
        {
            return other.Count == parent.Count + 1 && other.IsChildOf(parent);
        }
        #endregion
    }
}
