/*
 * Holds one Ember+ node on the consumer side and the entities registered under it. Register
 * methods build child nodes, parameters, functions and matrices from Glow messages. Each one is
 * filed by number in its own map, added to the shared _children list, and given its Glow contents
 * through an accept step. Then the node is marked dirty. AcceptOverride saves the node's own Glow
 * fields as PropertyDataSets. Visit later reports them through the IPropertyDataSetVisitor
 * overloads, which forward each value to an IEntityPropertyVisitor. RequestGetDirectory queues a
 * GetDirectory command for this node's path, and Discard clears the subtree depth first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ember.Dtd.Glow;
using Lanrotor.Common;
using Lanrotor.Common.Collections;
using Lanrotor.Common.Extensions;
using Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Commands;
using Lanrotor.Protocol.Framework;
using Lanrotor.Protocol.Framework.Gadgets;
using Lanrotor.Protocol.Framework.Gadgets.Model;
using SubscriptionManager = Lanrotor.Protocol.Framework.Routing.SubscriptionManager;
using EntityBase = Lanrotor.Protocol.Framework.Gadgets.Model.Node<Ember.Dtd.Glow.Node, Lanrotor.Protocol.Framework.Gadgets.Model.EntityAcceptContext>;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Model
{
    /// <summary>
    /// The class visits its own property data sets: each PropertyDataSet calls back into one of the
    /// typed Visit overloads below.
    /// </summary>
    internal sealed class Node
        : EntityBase
        , IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>
    {
        #region Attributes

        /// <summary>
        /// Stores the Glow path of the node, which is used as the target of its GetDirectory
        /// commands.
        /// </summary>
        private readonly Int32[] _path;

        // hierarchy
        private readonly List<IEntity> _children = new List<IEntity>();
        /// <summary>
        /// Each child kind has its own map keyed by Ember number, so a parameter and a node may
        /// share a number without clashing. _children keeps every kind in the order of
        /// registration.
        /// </summary>
        private readonly Dictionary<Int32, Node> _nodes = new Dictionary<Int32, Node>();
        private readonly Dictionary<Int32, Parameter> _parameters = new Dictionary<Int32, Parameter>();
        private readonly Dictionary<Int32, Function> _functions = new Dictionary<Int32, Function>();
        private readonly Dictionary<Int32, MatrixNode<Matrix>> _matrices = new Dictionary<int, MatrixNode<Matrix>>();

        /// <summary>
        /// Stores one data set per Property; a newer value for the same Property replaces the older
        /// one.
        /// </summary>
        private readonly Dictionary<Property, PropertyDataSet> _properties = new Dictionary<Property, PropertyDataSet>();

        #endregion

        #region .Ctor

        /// <summary>
        /// The identifier combines the Glow number with the Glow identifier string.
        /// </summary>
        public Node( INode parent
                   , Ember.Dtd.Glow.Node entity
                   , SubscriptionManager manager )
            : base( parent
                  , new Identifier( entity.Number
                                  ,entity.Identifier )
                  , manager
                  , true
                  , Property.Identifier | Property.MatrixProperties )
        {
            _path = entity.Path;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns null when no parameter has that number. The same holds for the two lookups
        /// below.
        /// </summary>
        public Parameter GetParameterOrDefault( Int32 number )
        {
            return GetOrDefault( _parameters
                               , number );
        }

        public Function GetFunctionOrDefault( Int32 number )
        {
            return GetOrDefault( _functions
                               , number );
        }

        public Node GetNodeOrDefault( Int32 number )
        {
            return GetOrDefault( _nodes
                               , number );
        }

        public Parameter Register( Ember.Dtd.Glow.Parameter glow, IMessageQueue queue )
        {
            // Parameters without an identifier are not registered, and null is returned in that
            // case.
            if( glow.Identifier.IsNullOrEmpty() )
            {
                return null;
            }

            var parameter = new Parameter( this
                                         , glow
                                         , SubscriptionManager );
            // The parameter is put into _parameters and _children first, and its accept step then
            // passes it the Glow contents through the queue.
            return Register( _parameters
                           , parameter
                           , entity => entity.Accept( glow
                                                    , queue
                                                    , EntityAcceptContext.Default ) );
        }

        public Function Register( Ember.Dtd.Glow.Function glow, IMessageQueue queue, InvocationCache<Function> cache )
        {
            // Functions are stored without an accept step. The invocation cache goes to the
            // Function's constructor instead.
            var function = new Function( this
                                        , glow
                                        , cache );
            return Register( _functions
                           , function );
        }

        public Node Register( Ember.Dtd.Glow.Node glow, IMessageQueue queue )
        {
            var node = new Node( this
                               , glow
                               , SubscriptionManager );
            // Registering a child node calls Accept on it, which ends in that child's
            // AcceptOverride below.
            return Register( _nodes
                           , node
                           , entity => entity.Accept( glow, queue, EntityAcceptContext.Default ) );
        }

        public MatrixNode<Matrix> Register( Ember.Dtd.Glow.Matrix glow, IMessageQueue queue, OrderedTree<int, Matrix> cache )
        {
            // A matrix message without content creates nothing and returns null.
            if( glow.HasContent )
            {
                var matrix = new Matrix( this
                                       , glow
                                       , SubscriptionManager );
                var node = new MatrixNode<Matrix>( matrix );
                return Register( _matrices
                               , node
                               , _ =>
                                    {
                                        // The matrix is registered with the cache before its Glow
                                        // contents are accepted.
                                        matrix.Register( cache );
                                        matrix.Accept( queue
                                                     , glow
                                                     , Framework.Routing.MatrixAcceptContext.Default );
                                    } );
            }

            return null;
        }

        /// <summary>
        /// Child nodes are discarded first, so the whole subtree is cleared depth first. Then every
        /// map, the child list and the properties of this node are emptied.
        /// </summary>
        public void Discard()
        {
            foreach( var node in _nodes.Values )
            {
                node.Discard();
            }

            _nodes.Clear();
            _matrices.Clear();
            _children.Clear();
            _functions.Clear();
            _parameters.Clear();
            _properties.Clear();
        }

        #endregion

        #region Entity overrides

        protected override IEnumerable<IEntity> Children
        {
            get { return _children; }
        }

        protected override void RequestGetDirectory( IMessageQueue queue
                                                   , GetDirectoryContext context )
        {
            // Asks for the directory of this node's path with the identifier and matrix
            // properties. The command is only queued here.
            var command = new GetDirectory( _path
                                          , Property.MatrixProperties
                                          | Property.Identifier );
            queue.Enqueue( command );
        }

        /// <summary>
        /// Only data sets whose Property overlaps the required mask are reported. Each one
        /// dispatches to the matching typed Visit overload, with the caller's visitor passed along
        /// as state.
        /// </summary>
        protected override void Visit( IEntityPropertyVisitor node, Property required )
        {
            foreach( var p in _properties.Values )
            {
                if( (p.Property & required) != 0 )
                {
                    p.Accept( this
                            , node );
                }
            }
        }

        protected override void AcceptOverride( Ember.Dtd.Glow.Node state
                                              , IMessageQueue queue
                                              , EntityAcceptContext context )
        {
            // Messages without content leave the stored properties and the dirty state as they
            // were.
            if( !state.HasContent )
            {
                return;
            }

            // Flags collects the properties that this message actually carried, so MarkDirty
            // reports only those. Fields missing from the message keep their earlier data sets
            // because Set only overwrites.
            var flags = Property.None;
            var description = state.Description;

            if( description != null )
            {
                flags |= Property.Description;
                Set( PropertyDataSet.Create( Property.Description
                                           , description ) );
            }

            if( state.IsOnline.HasValue )
            {
                flags |= Property.IsOnline;
                Set( PropertyDataSet.Create( Property.IsOnline
                                           , state.IsOnline.Value ) );
            }

            if( state.SchemaIdentifiers != null )
            {
                flags |= Property.SchemaIdentifier;
                Set( PropertyDataSet.Create( Property.SchemaIdentifier
                                           , state.SchemaIdentifiers ) );
            }

            MarkDirty( flags, true );
        }

        #endregion

        #region Register delegate

        /// <summary>
        /// Stores the entity under its number, appends it to _children and only then runs accept. A
        /// second entity with the same number replaces the map entry and is also appended to
        /// _children as a further element.
        /// </summary>
        private T Register<T>( Dictionary<Int32, T> map
                             , T entity
                             , Action<T> accept = null )
            where T : IEntity
        {
            map[ entity.Identifier.Number ] = entity;
            _children.Add( entity );

            if( accept != null )
            {
                accept( entity );
            }

            // mark the node so it shows up
            IsDirty = true;
            return entity;
        }

        private T GetOrDefault<T>( Dictionary<Int32, T> dictionary
                                 , Int32 number )
            where T : class
        {
            T value = default( T );
            // On a miss TryGetValue leaves value at default, so both exits give null for an
            // unknown number.
            if( dictionary.TryGetValue( number, out value ) )
            {
                return value;
            }

            return default( T );
        }

        /// <summary>
        /// Stores the data set under its own Property and returns that Property to the caller.
        /// </summary>
        private Property Set( PropertyDataSet property )
        {
            _properties[ property.Property ] = property;
            return property.Property;
        }

        #endregion

        #region IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit> implementation

        /// <summary>
        /// Every overload below hands the value unchanged to state.AddProperty and returns
        /// Unit.Ignore. They differ only in the value type they carry.
        /// </summary>
        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit( Property property
                                                                        , long value
                                                                        , IEntityPropertyVisitor state )
        {
            state.AddProperty( property
                             , value );
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit( Property property
                                                                        , double value
                                                                        , IEntityPropertyVisitor state )
        {
            state.AddProperty( property
                             , value );
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit( Property property
                                                                        , byte[] value
                                                                        , IEntityPropertyVisitor state )
        {
            state.AddProperty( property
                             , value );
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit( Property property
                                                                        , IEnumerable<String> value
                                                                        , IEntityPropertyVisitor state )
        {
            state.AddProperty( property
                             , value );
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit( Property property
                                                                        , IEnumerable<Tuple<Int32, String>> value
                                                                        , IEntityPropertyVisitor state )
        {
            state.AddProperty( property
                             , value );
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit( Property property
                                                                        , IEnumerable<Byte> value
                                                                        , IEntityPropertyVisitor state )
        {
            // The byte sequence is passed through AsArray before it is handed on.
            state.AddProperty( property
                             , value.AsArray() );
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit( Property property
                                                                        , String value
                                                                        , IEntityPropertyVisitor state )
        {
            state.AddProperty( property
                             , value );
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit( Property property
                                                                        , float value
                                                                        , IEntityPropertyVisitor state )
        {
            state.AddProperty( property
                             , value );
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit( Property property
                                                                        , Int32 value
                                                                        , IEntityPropertyVisitor state )
        {
            state.AddProperty( property
                             , value );
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit( Property property
                                                                        , Boolean value
                                                                        , IEntityPropertyVisitor state )
        {
            state.AddProperty( property
                             , value );
            return Unit.Ignore;
        }

        #endregion
    }
}
