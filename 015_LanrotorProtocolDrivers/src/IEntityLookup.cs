namespace Lanrotor.Protocol.Drivers
{
    using System;


    /// <remarks>
    /// Special warning: This type is NOT thread safe at all. Make sure <i>not</i> to use it across multiple threads, and to create a new instance every time.
    /// </remarks>
    public interface IEntityLookup : IDisposable
    {
        #region Methods

        IEntity Lookup(INode root, ObjectIdentifier path);
        /// <summary>
        /// The predicate receives each entity on the path along with an int. The count of entities
        /// visited is returned through count.
        /// </summary>
        IEntity LookupWhile(INode root, ObjectIdentifier path, Func<IEntity, int, bool> predicate, out int count);
        #endregion
    }
}
