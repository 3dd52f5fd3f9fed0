/*
 * Tests flags: true when flag shares any bit with flags.
 */
namespace Lanrotor.Protocol.Drivers.EmberPlus.Transform
{
    internal struct IsProperty
    {
        public static bool Set(Property flags, Property flag)
        {
            return (flags & flag) != 0;
        }
    }
}
