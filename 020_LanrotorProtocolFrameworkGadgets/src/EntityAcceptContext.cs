using Lanrotor.Common.Validation;

namespace Lanrotor.Protocol.Framework.Gadgets.Model
{
    /// <summary>
    ///     Class to hold all entity incoming messages context.
    /// </summary>
    public class EntityAcceptContext
    {
        /// <summary>
        ///     Prevents a default instance of the <see cref="EntityAcceptContext"/> class from being created.
        /// </summary>
        protected EntityAcceptContext() { }

        /// <summary>
        ///     Default context.
        /// </summary>
        public static readonly EntityAcceptContext Default = new EntityAcceptContext();
    }
}
