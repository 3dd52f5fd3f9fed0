/*
 * Tracks one live copy of a schema definition as a tree of SchemaEntity objects, fed from entities
 * found while traversing a remote tree. As a visitor, every entity kind goes through
 * IsSchemaEntryPoint: a match records the base path, stops further traversal from that point and
 * feeds the entity into the root. AcceptFromBasePath feeds data again later, either to finish the
 * schema or, once complete, to update properties only. SchemaComplete is raised when a call turns
 * the schema complete. Get, Discard and AcceptFromBasePath must run on the dispatcher's context.
 */
using System;

using Lanrotor.Common.Extensions;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Common;

namespace Lanrotor.Protocol.Framework
{
   public sealed class SchemaInstance : IEntityVisitor<TraverseContext<SchemaContext>, Unit>
   {
      /// <summary>
      /// Raised from IsSchemaEntryPoint or AcceptFromBasePath, on whichever call makes the root
      /// complete.
      /// </summary>
      public event EventHandler<SchemaCompleteEventArgs> SchemaComplete;

      public sealed class SchemaCompleteEventArgs : EventArgs
      {
         internal SchemaCompleteEventArgs(SchemaInstance definition) =>
            Definition = definition;

         public SchemaInstance Definition { get; }
      }

      public Property EntityPropertiesToMonitor { get; set; } = Property.Value;
      
      /// <summary>
      /// Valid only on a complete schema and on the dispatcher context; the identifiers from offset
      /// onward are resolved from the root entity.
      /// </summary>
      public SchemaEntity Get( string[] identifiers, int offset, int length )
      {
         Contract.ArgumentNotNull( identifiers, nameof( identifiers ) );
         Contract.ArgumentWithinRange( identifiers, offset, length );
         Contract.IsTrue<System.InvalidOperationException>(
               IsComplete, () => new System.InvalidOperationException( "Get must only be called when the schema is complete." )
         );
         Contract.IsFalse<System.InvalidOperationException>(
            _dispatcher.IsInvokeRequired, () => new System.InvalidOperationException( "Get must only be called within the dispatcher context." )
         );
         
         // An empty range means the path stops at the root itself.
         if ( length == 0 )
            return _root; // THIS IS IS THE CASE IF ALL IDENTIFIERS HAVE BEEN CONSUMED
         return _root.Get( identifiers, offset, length );
      }

      public bool IsComplete => _root.IsComplete;

      
      /// <summary>
      /// Clearing the base path turns AcceptFromBasePath into a no-op until an entry point is found
      /// again.
      /// </summary>
      public void Discard()
      {
         Contract.IsFalse<System.InvalidOperationException>(
            _dispatcher.IsInvokeRequired, () => new System.InvalidOperationException( "Get must only be called within the dispatcher context." )
         );

         _basePath = null;
         _root.Discard();         
      }

      /// <summary>
      /// Returns without work when there is no base path, or when the schema is already complete
      /// and no update was asked for.
      /// </summary>
      public void AcceptFromBasePath( INode root, SchemaContext context, bool update = false )
      {
         Contract.ArgumentNotNull( root, nameof( root ) );
         Contract.ArgumentNotNull( context, nameof( context ) );
         Contract.IsFalse<InvalidOperationException>( 
            _dispatcher.IsInvokeRequired, () => new InvalidOperationException( "Get must only be called within the dispatcher context." )
         );

         if ( ( _root.IsComplete && !update ) || _basePath == null )
            return;

         // Only an update on an already complete schema is limited to properties; otherwise the
         // walk still fills in missing entities.
         context.IsUpdatingPropertiesOnly = _root.IsComplete && update;

         _root.Accept( root, null, context );
         // The early return means an incomplete schema got here whenever update is false, so
         // completion at this point is new and the event fires once.
         if ( _root.IsComplete && !update )
         {
            context.IsComplete = true;
            SchemaComplete.Raise( this, new SchemaCompleteEventArgs( this ) );
         }
      }

      /// <summary>
      /// Both optional parameters are set by CreateInstanceAt, which passes a base path, so
      /// AcceptFromBasePath can act straight after construction.
      /// </summary>
      internal SchemaInstance( IAgent dispatcher, SchemaDefinition.Entity root, int maxDepth = 0, ObjectIdentifier basePath = null )
      {
         _root = new SchemaEntity( this, root );
         _dispatcher = dispatcher;
         _maxDepth = maxDepth;
         _basePath = basePath;
      }

      /// <summary>
      /// Throws when called off the dispatcher context, so other code can guard its own operations
      /// with one call.
      /// </summary>
      internal void AssertInvokedWithinDispatcherContext( string operation )
      {
         if ( _dispatcher.IsInvokeRequired )
            throw new System.InvalidOperationException( $"The operation {operation} must only be called within the dispatcher cotext." );
      }

      #region INTERNAL INVARIANTS
      private readonly IAgent _dispatcher;
      private readonly int _maxDepth;
      private readonly SchemaEntity _root;
      private ObjectIdentifier _basePath;
      #endregion      

      #region TRY RESOLVE SCHEMA ENTRY POINT
      /// <summary>
      /// Returns whether the entity matched; a match also takes over as the new base path, even if
      /// an earlier one was set.
      /// </summary>
      private bool IsSchemaEntryPoint( IEntity entity, TraverseContext<SchemaContext> context )
      {
         if ( _root.AppliesToSchema( entity ) )
         {
            // Tells the traversal not to go on below this entity, since the schema tree now
            // handles its children.
            context.Continue = false;
            _basePath = new ObjectIdentifier( entity );

            // The state is captured before Accept so that a visit to an already complete schema
            // does not raise the event again.
            var wasComplete = _root.IsComplete;
            _root.Accept( entity, null, context.State );

            // Raised only when this visit completes the schema, so it is raised once, as in
            // AcceptFromBasePath.
            if ( !wasComplete && _root.IsComplete )
            {
               context.State.IsComplete = true;
               SchemaComplete.Raise( this, new SchemaCompleteEventArgs( this ) );
            }

            return true;
         }

         return false;
      }
      #endregion

      #region VISITOR IMPLEMENTATION
      /// <summary>
      /// All four entity kinds share one path; the match result is not used and the return value
      /// carries nothing.
      /// </summary>
      Unit IEntityVisitor<TraverseContext<SchemaContext>, Unit>.Visit( INode entity, TraverseContext<SchemaContext> state )
      {
         IsSchemaEntryPoint( entity, state );
         return ( Unit.Ignore );
      }

      Unit IEntityVisitor<TraverseContext<SchemaContext>, Unit>.Visit( IMatrixNode entity, TraverseContext<SchemaContext> state )
      {
         IsSchemaEntryPoint( entity, state );
         return ( Unit.Ignore );
      }

      Unit IEntityVisitor<TraverseContext<SchemaContext>, Unit>.Visit( IParameter entity, TraverseContext<SchemaContext> state )
      {
         IsSchemaEntryPoint( entity, state );
         return ( Unit.Ignore );
      }

      Unit IEntityVisitor<TraverseContext<SchemaContext>, Unit>.Visit( IFunction entity, TraverseContext<SchemaContext> state )
      {
         IsSchemaEntryPoint( entity, state );
         return ( Unit.Ignore );
      }
      #endregion
   }
}
