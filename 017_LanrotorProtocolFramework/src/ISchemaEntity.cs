using Lanrotor.Common.Types;
using System;

namespace Lanrotor.Protocol.Framework
{
    /// <summary>
    /// Declares functionality for classes whose instances or derived instances can form a
    /// schema hierarchy.
    /// </summary>
    public interface ISchemaEntity
    {
        /// <summary>
        /// Gets the unique identifier of this instance.
        /// </summary>
        String Identifier { get; }

        /// <summary>
        /// Gets the schema identifier of this instance based on the <see cref="Identifier"/>.
        /// </summary>
        String SchemaIdentifier { get; }

        /// <summary>
        /// Gets a boolean value indicating if this instance contains any meta-data or not.
        /// </summary>
        Boolean HasMetaData { get; }

        /// <summary>
        /// Gets a reference containing meta-data specific to this instance if it has any; otherwise, null.
        /// </summary>
        IMetaDataDictionary MetaData { get; }
    }
}
