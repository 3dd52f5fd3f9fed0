/*
 * Builds a Command from decoded BER events. The constructor creates the element, links it to a
 * parent when one is given, and pushes itself onto the shared Context stack so that later events
 * reach it. Integer leaves fill the command type and the field mask. An Invocation container of
 * the matching application type hands control to a nested InvocationProcessor until that container
 * closes, and leaving this processor's own container pops it.
 */
using System;
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
    internal sealed class CommandProcessor : IDecodedElementProcessor<Context>
    {
        public CommandProcessor(Context context, ElementWithChildren parent)
        {
            Element = new Command();

            // With a null parent the command is created but never reparented.
            if (parent != null)
            {
                Element.Reparent(parent);
            }

            // Pushing here is what routes the following decoder events to this processor.
            context.Push(this);
        }

        public Command Element { get; }

        void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, ApplicationType type, Context state)
        {
            // Both the tag and the application type must match before a nested processor is
            // created.
            if (tag == Tags.Command.Invocation && type == Tags.Type.Invocation)
            {
                // The InvocationProcessor constructor pushes itself onto the Context, so events go
                // to it until its container closes; only its Element is kept here.
                Element.Invocation = new InvocationProcessor(state).Element;
            }
        }

        void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, UniversalType type, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, bool value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, string value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, Octets value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, RelativeObjectIdentifier value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, ObjectIdentifier value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, double value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, long value, Context state)
        {
            if (tag == Tags.Command.Number)
            {
                // The long is cast to the enum without a range check, so a number matching no
                // defined member is stored as it is.
                Element.Type = (CommandType) value;
            }
            else if (tag == Tags.Command.DirFieldMask)
            {
                Element.Mask = (DirFieldMask?) value;
            }
        }

        void IDecodedElementProcessor<Context>.LeaveContainer(Context state)
        {
            // Returns control to the enclosing processor; Context raises RootReady when only its
            // base processor is left.
            state.Pop();
        }
    }
}
