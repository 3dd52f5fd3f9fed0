using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Binding
{
    /// <summary>
    /// An abstract binding to an <see cref="IProtocol"/> endpoint with optional private data.
    /// </summary>
    /// <typeparam name="TContext">Private data of the binding</typeparam>
    public class Binding<TContext>
    {
        /// <summary>
        /// Only derived binding types can create instances; the context defaults to the default
        /// value of TContext when the caller passes none.
        /// </summary>
        protected internal Binding(IProtocol protocol, TContext context = default)
        {
            Protocol = protocol;
            Context = context;
        }

        /// <summary>
        /// Gets the assoiated <see cref="IProtocol"/> instance.
        /// </summary>
        public IProtocol Protocol { get; }
        /// <summary>
        /// Gets or sets the private data of the binding.
        /// </summary>
        public TContext Context { get; set; }
    }
}
