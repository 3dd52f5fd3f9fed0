/*
 * Models a GLOW command: subscribe, unsubscribe, get-directory or invoke. A command can sit under
 * a parameter, node, matrix or function, or stand alone. The constructors that take a parent all
 * pass through one private constructor, which appends the command to that parent's child list so
 * that it is encoded with the parent's children. Encoding writes a Command container holding the
 * command number, the optional field mask and the optional invocation.
 */
using System;
using Ember.Ber;
using Ember.Dtd.Glow.Extensions;

namespace Ember.Dtd.Glow {
    public enum CommandType {
        /// <summary>
        /// The later members count up from 30, so Unsubscribe is 31, GetDirectory is 32 and Invoke
        /// is 33; these numbers are what Encode writes as the command number.
        /// </summary>
        Subscribe = 30,
        Unsubscribe,
        GetDirectory,
        Invoke
    }

    /// <summary>
    /// The fields a GetDirectory asks for; the values are those of the GLOW DTD, except Class and
    /// LastIndex, which the DTD does not define.
    /// </summary>
    public enum DirFieldMask {
        Sparse = -2,
        All = -1,
        Default = 0,
        Identifier = 1,
        Description = 2,
        Tree = 3,
        Value = 4,
        Connections = 5,
        Class = 6,
        LastIndex = 7
    }

    public sealed class Command : Element {
        public Command(Parameter parent, CommandType type)
            : this(parent, type, null, null) {
        }

        public Command(Node parent, CommandType type)
            : this(parent, type, null, null) {
        }

        public Command(Matrix parent, CommandType type)
            : this(parent, type, null, null) {
        }

        /// <summary>
        /// An invoke command under a function always carries the Invocation, which names the call
        /// and its arguments.
        /// </summary>
        public Command(Function parent, Invocation invocation)
            : this(parent, CommandType.Invoke, null, invocation) {
        }

        public Command(CommandType type, Invocation invocation = null) {
            Type = type;
            Invocation = invocation;
        }

        public Command(CommandType type, DirFieldMask mask) {
            Type = type;
            Mask = mask;
        }

        internal Command() {
        }

        public CommandType Type { get; internal set; }

        public DirFieldMask? Mask { get; set; }

        public Invocation Invocation { get; set; }

        public override TResult Accept<TState, TResult>(
            IElementVisitor<TState, TResult> visitor,
            TState                           state) {
            return visitor.Visit(this, state);
        }

        protected override void Encode(
            Encoder output,
            Tag     outerTag) {
            output.WriteEnterContainer(outerTag, Tags.Type.Command);

            output.Write(Tags.Command.Number, (CommandType?)Type);
            output.Write(Tags.Command.DirFieldMask, Mask);
            output.Write(
                Tags.Command.Invocation,
                Invocation
            );

            output.WriteLeaveContainer();
        }

        /// <summary>
        /// Appends the command to the new parent's children through Insert, because a command keeps
        /// no parent link of its own that would need updating.
        /// </summary>
        internal override void Reparent(ElementWithChildren parent) {
            parent.Insert(this);
        }

        private Command(
            ElementWithChildren parent,
            CommandType         type,
            DirFieldMask?       mask,
            Invocation          invocation) {
            // A null parent throws here; otherwise the command joins the parent's children before
            // its fields are set.
            if (parent == null) throw new ArgumentNullException("parent");

            parent.Insert(this);

            Type = type;
            Mask = mask;
            Invocation = invocation;
        }
    }
}
