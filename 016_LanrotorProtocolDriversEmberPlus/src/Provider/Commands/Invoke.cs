/*
 * Turns an Ember+ invoke command into an invocation request on the addressed function. The
 * invocation id and arguments are taken from the Glow command once at construction, and the
 * invocation is queued when a function entity is visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ember.Dtd.Glow;
using Lanrotor.Common.Types;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Framework.Binding;
using Primitive = Lanrotor.Protocol.Drivers.EmberPlus.Transform.Primitive;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Provider.Commands
{
    internal sealed class Invoke<T> : Command<T>
    {
        private readonly Int32 _invocationId;
        private readonly Variant[] _arguments;

        public Invoke(Ember.Dtd.Glow.Command glow, CodecStream consumer, IdentifierBinding<T> binding, ObjectIdentifier identifier)
            : base(consumer, binding, identifier)
        {
            // A missing invocation or missing identifier both give id 0.
            _invocationId = glow.Invocation != null ? (Int32) (glow.Invocation.Identifier ?? 0) : 0;
            // Arguments are converted to Variant values in order. A missing invocation or argument
            // list gives an empty array rather than null.
            _arguments = glow.Invocation != null && glow.Invocation.Arguments != null ? glow.Invocation.Arguments.Select(argument => Primitive.Value(argument)).ToArray() : new Variant[0];
        }

        protected override void Visit(IFunction entity, CommandContext context)
        {
            try
            {
                // An InvalidOperationException from the request is swallowed, so the command ends
                // with nothing queued and no error passed on.
                entity.RequestInvocation(context.Queue, _invocationId, _arguments, InvocationContext.Default);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
