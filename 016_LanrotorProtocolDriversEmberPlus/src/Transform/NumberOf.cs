/*
 * Groups integer constants for matrix structures as nested const fields; being const, their values
 * are compiled directly into every place that uses them.
 */
namespace Lanrotor.Protocol.Drivers.EmberPlus.Transform
{
    /// <summary>
    /// Number of values constants for Ember structures
    /// </summary>
    internal struct NumberOf
    {
        public struct Matrix
        {
            public const int LabelsNode = 0x3E8;
            public const int PrimaryLabelsNode = 0x1;
            public const int ParametersNode = 0x7D0;
            public const int TargetNode = 0x1;
            public const int SourceNode = 0x2;
            public const int ConnectionNode = 0x3;
        }
    }
}
