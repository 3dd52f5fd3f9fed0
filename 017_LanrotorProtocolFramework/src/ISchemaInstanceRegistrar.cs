using Lanrotor.Protocol.Drivers;
using System;

namespace Lanrotor.Protocol.Framework
{
    /// <summary>
    /// Provides a generic way of registering <see cref="INode"/> items with an instance of type
    /// type <see cref="SchemaInstance"/>.
    /// <para>For further information see <see cref="SchemaInstance.NotifyOnReady(ISchemaInstanceRegistrar)"/>.</para>
    /// </summary>
    public interface ISchemaInstanceRegistrar
    {
        /// <summary>
        /// Registers an item of type <see cref="INode"/> to an instance of type <see cref="SchemaInstance"/>.
        /// </summary>
        /// <param name="instance">Reference to an instance of type <see cref="SchemaInstance"/>.</param>
        /// <param name="callback">Callback invoked when the item is of type <see cref="INode"/> and is registered.</param>
        void Register(SchemaInstance instance, Action<SchemaInstance, INode> callback);
    }
}
