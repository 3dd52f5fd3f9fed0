/*
 * Adds a parent link to the entity snapshot. The base first copies the source's properties; then a
 * parent that is not null must be immutable before it is stored.
 */
using System;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Immutable
{
    internal abstract class Entity<T>: Entity where T : IEntity
    {
        protected Entity(INode parent, T source, Property required = Property.None)
            : base(source, required)
        {
            // A null parent is accepted; Node.Create uses it for the root.
            if (parent != null)
            {
                Contract.IsTrue<ArgumentException>(!parent.IsMutable, 
                    () => new ArgumentException("The parent must be immutable."));
            }

            this.Parent = parent;
        }

        protected INode Parent { get; }
    }
}
