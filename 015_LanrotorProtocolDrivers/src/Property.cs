/*
 * Bit flags that name entity properties and serve as masks for dirty and required tests. All
 * equals 0x0213FC3F and covers Identifier through SchemaIdentifier, ValueMin through FormulaTx,
 * IsStream and MatrixProperties. It leaves out Children, ComponentCreationClass, PublishRequired,
 * SubscriptionRequired, DirtyMask, MatrixConnections and both transaction flags.
 */
namespace Lanrotor.Protocol.Drivers
{
    using System;


    [Flags]
    public enum Property : uint
    {
        /// <summary>
        /// Masking any value with None gives zero, so it never tests as set.
        /// </summary>
        None = 0x00000000,
        // All nodes.

        Identifier = 0x00000001,
        Description = 0x00000002,
        IsOnline = 0x00000004,
        IsWriteable = 0x00000008,
        IsCommand = 0x00000010,
        SchemaIdentifier = 0x00000020,
        Children = 0x00000040,
        ComponentCreationClass = 0x00000080,
        // Parameter.

        ValueMin = 0x00000400,
        ValueMax = 0x00000800,
        ValueEnumeration = 0x00001000,
        Value = 0x00002000,
        ValueFactor = 0x00004000,
        ValueFormat = 0x00008000,
        FormulaRx = 0x00010000,
        FormulaTx = 0x00020000,
        IsStream = 0x00100000,
        // Change notification.

        PublishRequired = 0x00200000,
        SubscriptionRequired = 0x00400000,
        DirtyMask = 0x00800000,
        // Matrix.

        MatrixProperties = 0x02000000,
        MatrixConnections = 0x04000000,
        EnterTransaction = 0x08000000,
        LeaveTransaction = 0x10000000,
        // Combinated.

        /// <remarks>
        /// This should contain all possible flags except what is semantically wrong.
        /// </remarks>
        All = 0x0213FC3F
    }
}
