/*
 * Mirrors a remote Ember+ matrix on the consumer side and turns incoming Glow elements into
 * updates of its targets, sources, labels and connections. The constructor derives the matrix
 * properties and a proxy factory from the Glow matrix, then works out the matrix path, the
 * parameter base path and the label base path. Register keys the matrix under each of those paths
 * in an ordered tree. Responses arrive through Accept, which dispatches back into the visitor
 * methods; parameters are routed by the tail of their path, and matrix elements refresh indices
 * and connections. Outgoing work is queued as GetDirectory and Connect commands, and the
 * GetPathFor methods build the same path layouts in reverse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ember.Dtd.Glow;
using Lanrotor.Common;
using Lanrotor.Common.Collections;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Memory;
using Lanrotor.Protocol.Drivers.EmberPlus.Transform;
using Lanrotor.Protocol.Framework;
using Lanrotor.Protocol.Framework.Gadgets;
using Lanrotor.Protocol.Framework.Routing;
using Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Commands;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Model
{
    /// <summary>
    /// Specializes the framework routing matrix with this namespace's Element, Source, Target and
    /// Connection types, and visits Glow elements itself with the message queue as visitor state
    /// and Unit as result.
    /// </summary>
    internal sealed class Matrix
        : Framework.Routing.Matrix<Element, Source, Target, Connection>
        , IElementVisitor<IMessageQueue, Unit>
    {
        #region Static members

        /// <summary>
        /// Missing Glow fields fall back to defaults: the type takes its enum default, counts
        /// become 0, and the addressing mode is NonLinear when both object lists are present and
        /// Linear otherwise. For example, a matrix with Sources and Targets but no AddressingMode
        /// is treated as NonLinear.
        /// </summary>
        private static MatrixProperties CreateProperties( Ember.Dtd.Glow.Matrix matrix
                                                        , Layer layer )
        {
            // Both lists must be non-null; a matrix that has only Sources counts as having no
            // object set.
            bool hasObjectSet = matrix.Sources != null && matrix.Targets != null;

            var properties = new MatrixProperties
                                            ( layer
                                                ,Primitive.MatrixType(matrix.Type.GetValueOrDefault())
                                                ,Primitive.AddressMode( matrix.AddressingMode.GetValueOrDefault( hasObjectSet 
                                                                                                                        ? MatrixAddressingMode.NonLinear
                                                                                                                        : MatrixAddressingMode.Linear ) )
                                                ,(int)matrix.TargetCount.GetValueOrDefault()
                                                ,(int)matrix.SourceCount.GetValueOrDefault()
                                                ,null );
            return properties;
        }

        /// <summary>
        /// Picks one of three factory shapes. Linear uses dense counts with the flag false.
        /// NonLinear without both lists uses counts with the flag true. NonLinear with both lists
        /// uses the explicit numbers; for example, Sources numbered 3 and 7 and a Target numbered 1
        /// give index sets {3, 7} and {1}. Every shape then gets the subscription manager and
        /// constructors for the three proxy types.
        /// </summary>
        private static Lanrotor.Protocol.Framework.Routing.MatrixProxyFactory<Source, Target, Connection> CreateProxyFactory( Ember.Dtd.Glow.Matrix matrixBase
                                                                                                                        , SubscriptionManager manager )
        {
            bool hasObjectSet = matrixBase.Sources != null && matrixBase.Targets != null;
            
            MatrixAddressingMode defaultAddressingMode = matrixBase.AddressingMode.GetValueOrDefault( hasObjectSet
                                                                                                        ? MatrixAddressingMode.NonLinear 
                                                                                                        : MatrixAddressingMode.Linear );
            int sourceCount = (int)matrixBase.SourceCount.GetValueOrDefault();
            int targetCount = (int)matrixBase.TargetCount.GetValueOrDefault();
            
            MatrixProxyFactory<Source, Target, Connection> factory = null;

            
            // An explicit Linear mode wins even when object lists are present; those lists are
            // then ignored here and only applied later by HandleMatrix.
            if( defaultAddressingMode == MatrixAddressingMode.Linear )
            {
                factory = Framework.Routing.MatrixProxyFactory.Create<Source, Target, Connection>( sourceCount
                                                                                        , targetCount
                                                                                        , false );
            }
            else if( matrixBase.Sources == null || matrixBase.Targets == null )
            {
                factory = Framework.Routing.MatrixProxyFactory.Create<Source, Target, Connection>( sourceCount
                                                                                        , targetCount
                                                                                        , true );
            }
            else
            {
                // Lazy LINQ projections of each Glow object's Number, cast to int.
                var sourceIndices = matrixBase.Sources.Select( source => (int)source.Number );
                var targetIndices = matrixBase.Targets.Select( target => (int)target.Number );

                factory = Framework.Routing.MatrixProxyFactory.Create<Source, Target, Connection>( sourceIndices
                                                                                        ,targetIndices );
            }

            // Each constructor casts the framework matrix back to this Matrix type, so the proxies
            // can reach its path helpers.
            return factory.With( manager )
                            .With( ( matrix, index ) => new Source( (Matrix)matrix, index ) )
                            .With( ( matrix, index ) => new Target( (Matrix)matrix, index ) )
                            .With( ( matrix, source, target ) => new Connection( (Matrix)matrix, source, target ) );
        }

        #endregion

        #region Methods

        /// <summary>
        /// A path under the label base path is checked first. There the tail selects a target label
        /// (1) or a source label (2) by number; for example, label base [1,4] and path [1,4,2,5]
        /// give tail [2,5], which sets source 5's label. Otherwise a path under the parameter base
        /// path updates a target, a source or a connection. Numbers that the proxy does not know
        /// are dropped silently.
        /// </summary>
        private void HandleParameter( Ember.Dtd.Glow.Parameter parameter, IMessageQueue queue )
        {
            var path = parameter.Path;

            if( Path.IsMatrixLabelPath( _labelBasePath, path ) )
            {
                // 5.1.4 Matrix labels tag (seem to go against the section id
                // section...) for matrix, it is indeed mandatory to return
                // all the identifier of objects (source, target...) in the
                // labels section
                if( parameter.Value == null )
                {
                    // A label parameter with no value changes nothing, so an existing label is
                    // kept.
                    return;
                }

                var value = Primitive.Value( parameter.Value );

                int offset = _labelBasePath.Length;
                int length = path.Length - offset;
                // The tail is the part of the path after the label base.
                var tail = GetTailOf( path, offset, length );

                // Only two-element tails name a label; other lengths, such as the species node
                // itself, are ignored.
                if( tail.Length == 2 )
                {
                    if( tail[ 0 ] == 1 )
                    {
                        Target target = ProxyWithType.GetTarget( tail[ 1 ] );

                        if( target == null )
                        {
                            return;
                        }

                        // Values of any type are stored as their string form.
                        target.Label.Value = value.AsString();
                    }else if( tail[ 0 ] == 2 )
                    {
                        Source source = ProxyWithType.GetSource( tail[ 1 ] );

                        if( source == null )
                        {
                            return;
                        }

                        source.Label.Value = value.AsString();
                    }
                }
            }
            else if( Path.IsMatrixParameterPath( _parameterBasePath, path ) )
            {
                int offset = _parameterBasePath.Length;
                int length = path.Length - offset;

                // The tail is the part of the path after the parameter base.
                var tail = GetTailOf( path, offset, length );

                // Three elements are species, signal number and the parameter's own number; the
                // last is not read here, because the whole parameter is passed on.
                if( tail.Length == 3 )
                {
                    // object proper
                    if( tail[ 0 ] == 1 )
                    {
                        Target target = ProxyWithType.GetTarget( tail[ 1 ] );

                        if( target != null )
                        {
                            target.AddOrUpdate( parameter
                                              , queue );
                        }
                    }
                    else if( tail[ 0 ] == 2 )
                    {
                        Source source = ProxyWithType.GetSource( tail[ 1 ] );

                        if( source != null )
                        {
                            source.AddOrUpdate( parameter
                                              , queue );
                        }
                    }
                }
                else if( tail.Length == 4 )
                {
                    // The path holds the target before the source, while GetConnection takes the
                    // source first; GetPathFor(Connection) writes the same target-then-source
                    // order.
                    if( tail[ 0 ] == 3 )
                    {
                        int target = tail[ 1 ];
                        int source = tail[ 2 ];

                        Connection connection = ProxyWithType.GetConnection( source, target );

                        if( connection == null )
                        {
                            return;
                        }

                        connection.AddOrUpdate( parameter
                                              , queue );
                    }
                }
            }
        }

        /// <summary>
        /// When both object lists are present, their numbers become the proxy's valid indices and
        /// the properties are flagged dirty; connections are processed in every case.
        /// </summary>
        private void HandleMatrix( Ember.Dtd.Glow.Matrix matrix )
        {
            var sources = matrix.Sources;
            var targets = matrix.Targets;

            if( sources != null && targets != null )
            {
                ProxyWithType.AssumeSourceIndices( from source in sources 
                                                   select (int)source.Number );

                ProxyWithType.AssumeTargetIndices( from target in targets 
                                                   select (int)target.Number );

                MarkDirty( Property.MatrixProperties, true );
            }

            HandleMatrixConnectionList( matrix );
        }

        /// <summary>
        /// Only entries whose operation resolves to Absolute are applied; entries without a target
        /// number, or with a target the proxy does not know, are skipped. Each remaining Glow
        /// connection goes whole to its target.
        /// </summary>
        private void HandleMatrixConnectionList( Ember.Dtd.Glow.Matrix matrix )
        {
            var connections = matrix.Connections;

            if( connections == null )
            {
                return;
            }

            foreach( var connection in connections )
            {
                if( connection.Operation.GetValueOrDefault() == Ember.Dtd.Glow.ConnectionOperation.Absolute )
                {
                    if( connection.Target.HasValue )
                    {
                        var target = ProxyWithType.GetTarget( connection.Target.Value );

                        if( target != null )
                        {
                            target.Accept( connection );
                        }
                    }
                }
            }
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Glow path of the matrix itself, used as the address of its commands and as a tree key.
        /// </summary>
        private readonly Int32[] _path;
        /// <summary>
        /// Prefix under which source, target and connection parameters live; empty when the matrix
        /// declares no parameters location.
        /// </summary>
        private readonly Int32[] _parameterBasePath;
        /// <summary>
        /// Prefix of the label tree; empty when the matrix has no labels.
        /// </summary>
        private readonly Int32[] _labelBasePath;

        #endregion
        

        #region .Ctor

        /// <summary>
        /// The base constructor receives properties built with a Layer from the Glow number, plus
        /// the proxy factory, before the base paths are computed here.
        /// </summary>
        public Matrix( INode parent
                     , Ember.Dtd.Glow.Matrix glow
                     , SubscriptionManager manager )
                : base( parent
                      , CreateProperties(  glow
                                            , new Layer( glow.Number ))
                      , CreateProxyFactory( glow
                                          , manager ) )
        {
            var parameterLocation = glow.ParametersLocation;
            // Only the first label entry is used; it is null when Labels is null.
            var label = glow.Labels?[ 0 ];

            SubscriptionManager = manager;
            _path = glow.Path;

            if( parameterLocation.HasValue )
            {
                if( parameterLocation.Value.Kind == ParametersLocationKind.Inline )
                {
                    // Inline locations sit one level below the matrix. For example, path [1,2]
                    // with Inline 5 gives [1,2,5].
                    _parameterBasePath = new Int32[ _path.Length + 1 ];

                    _parameterBasePath[ _path.Length ] = parameterLocation.Value.Inline.Value;
                    Segment.Copy( _path
                                , 0
                                , _parameterBasePath
                                , 0
                                , _path.Length );
                }
                else
                {
                    // A non-inline location supplies an absolute base path, which is used as is.
                    _parameterBasePath = parameterLocation.Value.BasePath;
                }
            }
            else
            {
                _parameterBasePath = new Int32[ 0 ];
            }

            if( label != null )
            {
                _labelBasePath = label.BasePath;
            }
            else
            {
                _labelBasePath = new Int32[ 0 ];
            }

            // Flagged dirty so that the properties derived at construction count as changed.
            MarkDirty( Property.MatrixProperties, true );
        }

        #endregion

        #region IMatrixBase implementation

        /// <summary>
        /// Always requests the matrix directory. When a label base exists, it also sends one
        /// GetDirectory covering two paths: the label base plus the Source species number, and the
        /// label base plus the Target species number. That request is tagged with MatrixProperties.
        /// </summary>
        protected override void RequestGetDirectory( IMessageQueue queue
                                                   , GetDirectoryContext context )
        {
            var command = new GetDirectory( EntityType.MatrixNode
                                          , _path );
            queue.Enqueue( command );

            if( _labelBasePath.Any() )
            {
                int[] targetLabelBasePath = new int[ _labelBasePath.Length + 1 ];
                int[] sourceLabelBasePath = new int[ _labelBasePath.Length + 1 ];

                _labelBasePath.CopyTo( targetLabelBasePath, 0 );
                _labelBasePath.CopyTo( sourceLabelBasePath, 0 );
                targetLabelBasePath[ _labelBasePath.Length ] = (int)MatrixLabelSpecies.Target;
                sourceLabelBasePath[ _labelBasePath.Length ] = (int)MatrixLabelSpecies.Source;

                var labelCommand = new GetDirectory( new int[][]
                                                        {
                                                            sourceLabelBasePath
                                                            ,targetLabelBasePath
                                                        }
                                                   ,Property.MatrixProperties );
                queue.Enqueue( labelCommand );
            }
        }

        /// <summary>
        /// Hands itself to the response element so that the matching Visit overload below runs,
        /// with the queue as state.
        /// </summary>
        public override void Accept( IMessageQueue queue
                                   , Element response
                                   , MatrixAcceptContext context )
        {
            response.Accept( this
                           , queue );
        }

        /// <summary>
        /// All requested operations go out as one Connect command addressed to the matrix path.
        /// </summary>
        public override void RequestConnect( IMessageQueue queue
                                           , IEnumerable<ConnectionOperation> connections
                                           , ConnectionOperationContext context )
        {
            var command = new Connect( _path
                                     , connections );
            queue.Enqueue( command );
        }
        #endregion

        #region Methods

        /// <summary>
        /// Copies length elements starting at offset. For example, [1,4,2,5] with offset 2 and
        /// length 2 gives [2,5]; a length of 0 gives an empty array.
        /// </summary>
        private T[] GetTailOf<T>( T[] basePath
                                , Int32 offset
                                , Int32 length )
        {
            T[] r = new T[ length ];

            for( int i = 0; i < length; i++ )
            {
                r[ i ] = basePath[ offset + i ];
            }

            return r;
        }

        /// <summary>
        /// Builds the reverse of the three-element parameter routing, without the parameter number.
        /// For example, base [1,2,5] and target 3 give [1,2,5,1,3]. Any other signal type leaves
        /// the last two entries as 0.
        /// </summary>
        public Int32[] GetPathFor( Signal signal )
        {
            SignalType type = signal.Type;
            Int32[] path = new Int32[ _parameterBasePath.Length + 2 ];

            _parameterBasePath.CopyTo( path, 0 );

            if( type == SignalType.Target )
            {
                path[ _parameterBasePath.Length ] = 1;
                path[ _parameterBasePath.Length + 1 ] = signal.Index;
            }
            else if( type == SignalType.Source )
            {
                path[ _parameterBasePath.Length ] = 2;
                path[ _parameterBasePath.Length + 1 ] = signal.Index;
            }

            return path;
        }

        /// <summary>
        /// Lays out parameter base, 3, target and source, matching the four-element tail that
        /// HandleParameter reads, without the parameter number.
        /// </summary>
        public Int32[] GetPathFor( Connection connection )
        {
            // Viewed as Lanrotor.Protocol.Drivers.Connection to read its Target and Source
            // numbers.
            Lanrotor.Protocol.Drivers.Connection entry = connection;
            Int32[] path = new Int32[ _parameterBasePath.Length + 3 ];

            _parameterBasePath.CopyTo( path, 0 );

            path[ _parameterBasePath.Length ] = 3;
            path[ _parameterBasePath.Length + 1 ] = entry.Target;
            path[ _parameterBasePath.Length + 2 ] = entry.Source;

            return path;
        }

        /// <summary>
        /// Uses the same species layout on the label base. For example, label base [1,4] and source
        /// 7 give [1,4,2,7].
        /// </summary>
        public Int32[] GetPathForSignalLabel( SignalType type
                                            , Int32 index )
        {
            Int32[] path = new Int32[ _labelBasePath.Length + 2 ];

            _labelBasePath.CopyTo( path, 0 );

            if( type == SignalType.Target )
            {
                path[ _labelBasePath.Length ] = 1;
                path[ _labelBasePath.Length + 1 ] = index;
            }
            else if( type == SignalType.Source )
            {
                path[ _labelBasePath.Length ] = 2;
                path[ _labelBasePath.Length + 1 ] = index;
            }

            return path;
        }

        /// <summary>
        /// Always keys the matrix under its own path. The parameter base is added only when it is
        /// non-empty and its leading elements differ from the matrix path, so inline bases such as
        /// [1,2,5] under [1,2] are not inserted. The label base is added whenever it is non-empty.
        /// </summary>
        public void Register( OrderedTree<Int32, Matrix> cache )
        {
            cache.Insert( _path
                        , this );

            if( _parameterBasePath.Any() && !_path.IsRangeEqual( 0
                                                               , _parameterBasePath
                                                               , 0
                                                               , _path.Length ) )
            {
                cache.Insert( _parameterBasePath
                            , this );
            }

            if( _labelBasePath.Any() )
            {
                cache.Insert( _labelBasePath
                            , this );
            }
        }

        /// <summary>
        /// The same manager that was attached to the proxy factory.
        /// </summary>
        public SubscriptionManager SubscriptionManager { get; }

        #endregion

        #region IElementVisitor<IMessageQueue, Unit>

        /// <summary>
        /// Stream collections carry nothing the matrix uses.
        /// </summary>
        Unit
        IElementVisitor<IMessageQueue, Unit>
        .Visit( StreamCollection element
              , IMessageQueue state )
        {
            return Unit.Ignore;
        }

        /// <summary>
        /// Handles the parameter, then walks its children, so nested parameters are each routed by
        /// their own path.
        /// </summary>
        Unit
        IElementVisitor<IMessageQueue, Unit>
        .Visit( Ember.Dtd.Glow.Parameter element
              , IMessageQueue state )
        {
            HandleParameter( element
                           , state );

            var children = element.Children;

            if( children != null )
            {
                children.ForEach( child => child.Accept( this
                                                       , state ) );
            }

            return Unit.Ignore;
        }

        /// <summary>
        /// Matrix elements refresh object indices and connections; the queue is not needed for
        /// that.
        /// </summary>
        Unit
        IElementVisitor<IMessageQueue, Unit>
        .Visit( Ember.Dtd.Glow.Matrix element
              , IMessageQueue state )
        {
            HandleMatrix( element );
            return Unit.Ignore;
        }

        /// <summary>
        /// Commands, functions, nodes, templates and invocation results are ignored by the matrix.
        /// </summary>
        Unit
        IElementVisitor<IMessageQueue, Unit>
        .Visit( Command entity
               , IMessageQueue state )
        {
            return Unit.Ignore;
        }

        Unit
        IElementVisitor<IMessageQueue, Unit>
        .Visit( Ember.Dtd.Glow.Function entity
              , IMessageQueue state )
        {
            return Unit.Ignore;
        }

        Unit
        IElementVisitor<IMessageQueue, Unit>
        .Visit( Ember.Dtd.Glow.Node entity
              , IMessageQueue state )
        {
            return Unit.Ignore;
        }

        Unit
        IElementVisitor<IMessageQueue, Unit>
        .Visit( Template entity
              , IMessageQueue state )
        {
            return Unit.Ignore;
        }

        Unit
        IElementVisitor<IMessageQueue, Unit>
        .Visit( InvocationResult entity
              , IMessageQueue state )
        {
            return Unit.Ignore;
        }

        /// <summary>
        /// Visits each element of the collection in turn; a collection with a null element list
        /// does nothing.
        /// </summary>
        Unit
        IElementVisitor<IMessageQueue, Unit>
        .Visit( ElementCollection element
              , IMessageQueue state )
        {
            if( element.Elements == null )
            { return Unit.Ignore; }

            element.Elements.ForEach( child => child.Accept( this
                                                            , state ) );

            return Unit.Ignore;
        }

        #endregion
    }
}
