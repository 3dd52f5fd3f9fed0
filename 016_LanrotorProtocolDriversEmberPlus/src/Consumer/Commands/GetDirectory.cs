using System;
using System.Collections.Generic;
using System.Linq;
using Ember.Dtd.Glow;
using Lanrotor.Common.Io;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers.EmberPlus.Transport;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Commands
{
    using Function = Ember.Dtd.Glow.Function;
    using Matrix = Ember.Dtd.Glow.Matrix;

    /// <summary>
    /// Contract used to send a GetDirectory command to a node on the provider.
    /// </summary>
    public sealed class GetDirectory : IEncodableMessage<GetDirectory>
    {
        /// <summary>
        /// Holds the encoded GetDirectory request, built once in whichever constructor runs.
        /// </summary>
        private readonly StreamBuffer _buffer;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetDirectory"/> class.
        /// </summary>
        /// <param name="path">
        /// The path (qualified identifier) to the entity to get the directory of.
        /// </param>
        /// <param name="flags">
        /// The flags to determine which types of children should be returned.
        /// </param>
        public GetDirectory(int[] path, Property flags = Property.All)
            : this(path, PropertiesToFieldMask(flags))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetDirectory" /> class.
        /// This constructor defaults to requesting the root of the provider.
        /// </summary>
        /// <param name="flags">
        /// The flags to determine which types of children should be returned.
        /// </param>
        public GetDirectory(Property flags = Property.All)
            : this(PropertiesToFieldMask(flags))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetDirectory"/> class.
        /// </summary>
        /// <param name="path">
        /// The path (qualified identifier) to the entity to get the directory of.
        /// </param>
        /// <param name="mask">
        /// The mask.
        /// </param>
        public GetDirectory(int[] path, DirFieldMask mask)
        {
            // The path is required, but an empty array is passed on as is.
            Contract.ArgumentNotNull(path, "path");

            var output = default(StreamBuffer);

            Encoding.Encode(
                Root.Create(new[]
                {
                    new Node(path, new Command(CommandType.GetDirectory, mask))
                }),
                (buffer, offset, length) => { output = StreamBuffer.From(buffer, offset, length); });

            _buffer = output;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetDirectory" /> class.
        /// </summary>
        /// <param name="type">
        /// The type of entity to get the direcory for.
        /// </param>
        /// <param name="path">
        /// The path (qualified identifier) to the entity to get the directory of.
        /// </param>
        public GetDirectory(EntityType type, int[] path)
            : this(type, path, DirFieldMask.Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetDirectory" /> class.
        /// </summary>
        /// <param name="type">
        /// The type of entity to get the direcory for.
        /// </param>
        /// <param name="path">
        /// The path (qualified identifier) to the entity to get the directory of.
        /// </param>
        /// <param name="mask">
        /// The mask.
        /// </param>
        public GetDirectory(EntityType type, int[] path, DirFieldMask mask)
        {
            Contract.ArgumentNotNull(path, "path");

            Element element = null;

            // The element kind decides which Glow element carries the command; any type not listed
            // falls back to a Node.
            switch (type)
            {
                case EntityType.Function:
                    element = new Function(path, new Command(CommandType.GetDirectory, mask));
                    break;

                case EntityType.MatrixNode:
                    element = new Matrix(path, new Command(CommandType.GetDirectory, mask));
                    break;

                case EntityType.Parameter:
                    element = new Parameter(path, new Command(CommandType.GetDirectory, mask));
                    break;

                default:
                    element = new Node(path, new Command(CommandType.GetDirectory, mask));
                    break;
            }

            var output = default(StreamBuffer);

            Encoding.Encode(
                Root.Create(new[]
                {
                    element
                }),
                (buffer, offset, length) => { output = StreamBuffer.From(buffer, offset, length); });

            _buffer = output;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetDirectory"/> class.
        /// </summary>
        /// <param name="mask">
        /// The mask.
        /// </param>
        public GetDirectory(DirFieldMask mask)
        {
            // With no path, the command sits directly under the root, which asks for the
            // provider's top level.
            var output = default(StreamBuffer);

            Encoding.Encode(
                Root.Create(new[]
                {
                    new Command(CommandType.GetDirectory, mask)
                }),
                (buffer, offset, length) => { output = StreamBuffer.From(buffer, offset, length); });

            _buffer = output;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetDirectory"/> class.
        /// </summary>
        /// <param name="paths">
        /// The paths.
        /// </param>
        /// <param name="flags">
        /// The flags to determine which types of children should be returned.
        /// </param>
        public GetDirectory(IEnumerable<int[]> paths, Property flags = Property.All)
        {
            // Only the sequence itself is checked; a null path inside it is not guarded against
            // here.
            Contract.ArgumentNotNull(paths, "paths");
            
            var output = default(StreamBuffer);
            // Every path in the batch gets the same mask, so all nodes are asked for the same
            // fields.
            var mask = PropertiesToFieldMask(flags);

            // One Node per path in a single root, so the whole batch goes out as one message.
            Encoding.Encode(
                Root.Create(paths.Select(path => new Node(path, new Command(CommandType.GetDirectory, mask)))),
                (buffer, offset, length) => { output = StreamBuffer.From(buffer, offset, length); });

            _buffer = output;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetDirectory"/> class.
        /// </summary>
        /// <param name="entity">
        /// The entity.
        /// </param>
        /// <param name="create">
        /// The create.
        /// </param>
        /// <param name="flags">
        /// The flags to determine which types of children should be returned.
        /// </param>
        public GetDirectory(INode entity, Func<INode, ObjectIdentifier> create, Property flags = Property.All)
        {
            Contract.ArgumentNotNull(entity, "entity");
            Contract.ArgumentNotNull(create, "create");

            var output = default(StreamBuffer);
            var mask = PropertiesToFieldMask(flags);

            // The identifier is built from the entity through the supplied delegate, so the path
            // layout is up to the caller.
            Encoding.Encode(
                Root.Create(new[]
                {
                    new Node(
                        create(entity).AsArray,
                        new Command(CommandType.GetDirectory, mask))
                }),
                (buffer, offset, length) => { output = StreamBuffer.From(buffer, offset, length); });

            _buffer = output;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetDirectory"/> class.
        /// </summary>
        /// <param name="entities">
        /// The entities.
        /// </param>
        /// <param name="create">
        /// The create.
        /// </param>
        /// <param name="flags">
        /// The flags to determine which types of children should be returned.
        /// </param>
        public GetDirectory(IEnumerable<INode> entities, Func<INode, ObjectIdentifier> create, Property flags = Property.All)
        {
            Contract.ArgumentNotNull(entities, "entities");
            Contract.ArgumentNotNull(create, "create");

            var output = default(StreamBuffer);
            var mask = PropertiesToFieldMask(flags);

            // The delegate runs once per entity while encoding, in the order the entities are
            // enumerated.
            Encoding.Encode(
                Root.Create(
                    entities.Select(
                        entity =>
                            new Node(
                                create(entity).AsArray,
                                new Command(CommandType.GetDirectory, mask)))),
                (buffer, offset, length) => { output = StreamBuffer.From(buffer, offset, length); });

            _buffer = output;
        }

        /// <summary>
        /// Provides a simple mapping between the type of entity and the GetDirectory response required.
        /// </summary>
        /// <param name="flags">
        /// The flags to determine which types of children should be returned.
        /// </param>
        /// <returns>
        /// The GetDirectory response mask.
        /// </returns>
        private static DirFieldMask PropertiesToFieldMask(Property flags)
        {
            // ComponentCreationClass wins over any other flag combined with it.
            if ((flags & Property.ComponentCreationClass) != 0)
            {
                return DirFieldMask.Class;
            }
            else if (flags == Property.Identifier)
            {
                return DirFieldMask.Identifier;
            }
            else if (flags == Property.Description)
            {
                return DirFieldMask.Description;
            }
            else if (flags == Property.Children)
            {
                // Asking for children maps to the LastIndex mask.
                return DirFieldMask.LastIndex;
            }
            else
            {
                return DirFieldMask.Default;
            }
        }

        StreamBuffer IEncodableMessage.Encode()
        {
            return _buffer;
        }
    }
}
