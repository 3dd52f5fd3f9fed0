/*
 * Routes decoded BER events to whichever processor is on top of a stack, and collects the decoded
 * root. The processor passed to the constructor sits at the bottom, and Discard never removes it.
 * Element processors push themselves when they are created and call Pop when their container ends.
 * When a Pop leaves only the bottom processor, RootReady is raised with the current Root, which
 * some processor sets through SetRoot. Discard resets both the stack and the root so a new message
 * can be decoded.
 */
using System;
using System.Collections.Generic;
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
    internal sealed class Context : IDecodedElementProcessor<Context>
    {
        /// <summary>
        /// The top entry receives every call forwarded by this class.
        /// </summary>
        private readonly Stack<IDecodedElementProcessor<Context>> m_stack;

        public Context(IDecodedElementProcessor<Context> processor)
        {
            // The enumerable constructor pushes its items in order, so the given processor becomes
            // the only entry and the bottom of the stack.
            m_stack = new Stack<IDecodedElementProcessor<Context>>(new[] { processor });
        }

        public ElementRoot Root { get; private set; }

        public event EventHandler<RootReadyEventArgs> RootReady;

        public void SetRoot(ElementRoot root)
        {
            // A message may set only one root. A second call throws until Discard clears Root.
            if (Root == null)
            {
                Root = root;
            }
            else
            {
                throw new InvalidOperationException("A root has already been set.");
            }
        }

        public void Discard()
        {
            // Stops at one entry so the base processor stays available for the next message.
            while (m_stack.Count > 1)
            {
                m_stack.Pop();
            }

            // Clearing Root lets SetRoot accept the root of the next message.
            Root = null;
        }

        public void Pop()
        {
            m_stack.Pop();

            // A count of one means the outermost element has just closed. For example, with base,
            // root and child processors stacked, popping the child leaves 2 and raises nothing;
            // popping the root leaves 1 and raises RootReady.
            if (m_stack.Count == 1)
            {
                // Copying the delegate to a local means a handler removed between the null check
                // and the call cannot cause a null reference.
                var onRootReady = RootReady;

                if (onRootReady != null)
                {
                    // Root is passed as it is, which is null if no processor called SetRoot.
                    onRootReady(this, new RootReadyEventArgs(Root));
                }
            }
        }

        public void Push(IDecodedElementProcessor<Context> processor)
        {
            m_stack.Push(processor);
        }

        private IDecodedElementProcessor<Context> Processor
        {
            // Stack.Peek throws InvalidOperationException on an empty stack.
            get { return m_stack.Peek(); }
        }

        void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, UniversalType type, Context state)
        {
            // Each forwarding member passes the caller's state through unchanged, so nested
            // processors push onto and pop from this same Context.
            Processor.EnterContainer(tag, type, state);
        }

        void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, ApplicationType type, Context state)
        {
            Processor.EnterContainer(tag, type, state);
        }

        void IDecodedElementProcessor<Context>.LeaveContainer(Context state)
        {
            Processor.LeaveContainer(state);
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, bool value, Context state)
        {
            Processor.Leaf(tag, type, value, state);
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, long value, Context state)
        {
            Processor.Leaf(tag, type, value, state);
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, double value, Context state)
        {
            Processor.Leaf(tag, type, value, state);
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, string value, Context state)
        {
            Processor.Leaf(tag, type, value, state);
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, RelativeObjectIdentifier value, Context state)
        {
            Processor.Leaf(tag, type, value, state);
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, ObjectIdentifier value, Context state)
        {
            Processor.Leaf(tag, type, value, state);
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, Octets value, Context state)
        {
            Processor.Leaf(tag, type, value, state);
        }
    }
}
