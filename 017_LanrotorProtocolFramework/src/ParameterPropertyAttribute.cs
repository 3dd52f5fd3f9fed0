/*
 * Marks a field or property with descriptive parameter metadata, at most once per member and not
 * through inheritance; bounds, factor and format are kept as strings for whatever reads the
 * attribute to interpret.
 */
namespace Lanrotor.Protocol.Framework
{
    using System;

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property , Inherited = false, AllowMultiple = false)]
    public sealed class ParameterPropertyAttribute : Attribute
    {
        public string Description { get; set; }
        public string MaxValue { get; set; }
        public string MinValue { get; set; }
        public string Factor { get; set; }
        public string Format { get; set; }
        public bool IsWriteable { get; set; }
        public bool IsCommand { get; set; }
    }
}
