/*
 * Keeps a schema definition tree in step with the entity tree of a device. Each SchemaEntity
 * mirrors one definition entry and gets fixed children for its named entries. Accept binds an
 * entity to the entry, recurses into matching children, and builds instances from a template entry
 * for unnamed or array children. Along the way it reports dirty properties, cached function
 * results, childless nodes and new array instances to the SchemaContext. Discard unbinds a whole
 * subtree, and Get and Accept assert that they run in the dispatcher context of the owning
 * SchemaInstance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanrotor.Common.Types;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework
{
   /// <summary>
   /// Binds one entry of a schema definition to the entity found for it in a device tree, and
   /// tracks whether it and every required entry below it have been found.
   /// </summary>
   public sealed class SchemaEntity : ISchemaEntity
   {
      internal SchemaEntity( SchemaInstance instance, SchemaDefinition.Entity definition )
         : this( instance, definition, null )
      {
      }

      private SchemaEntity( SchemaInstance instance, SchemaDefinition.Entity definition, SchemaEntity parent )
      {
         _instance = instance;
         _definition = definition;
         _parent = parent;
         // Wildcard entries become templates instead of fixed children, and an array definition
         // gets no fixed children at all, because Accept creates its children per element.
         _children = ( definition.Children ?? new SchemaDefinition.Entity[0] )
            .Where( child => !child.IsWildcard && !definition.IsArray )
            .Select( child => new SchemaEntity( instance, child, this ) )
            .ToArray();
      }

      /// <summary>
      /// The name of the bound entity; before one is bound, the identifier of the definition.
      /// </summary>
      public string Identifier => ( Entity != null ? Entity.Identifier.Name : _definition.Identifier );

      /// <summary>
      /// Joins the definition identifiers from the root down with '/', for example
      /// root/inputs/gain; bound entity names play no part here.
      /// </summary>
      public string SchemaIdentifier => ( _parent == null ? _definition.Identifier : $"{_parent.SchemaIdentifier}/{_definition.Identifier}" );

      public bool HasMetaData => _definition.HasMetaData;

      public IMetaDataDictionary MetaData => _definition.MetaDataDictionary;

      /// <summary>
      /// The entity of the device tree bound to this entry, or null while it is not found.
      /// </summary>
      public IEntity Entity { get; private set; }

      public bool IsComplete { get; private set; }

      public SchemaEntity Get( string[] identifiers, int offset, int length )
      {
         _instance.AssertInvokedWithinDispatcherContext( nameof( Get ) );

         // Searches the fixed children and then the template instances by Identifier, which is the
         // bound entity name once an entity is bound. A missing segment yields null; otherwise
         // recursion moves to the next segment until length reaches one.
         var child = Children.FirstOrDefault( entity => entity.Identifier == identifiers[ offset ] );
         if ( child == null || length == 1 )
            return child;
         return child.Get( identifiers, offset + 1, length - 1 );
      }

      public void Discard()
      {
         Entity = null;
         IsComplete = false;
         // Instances are dropped, so a later Accept creates new ones and reports any array
         // instances to the context again.
         _instances.Clear();
         foreach ( var child in _children )
            child.Discard();
      }

      internal bool AppliesToSchema( IEntity entity ) =>
         SchemaDefinition.AppliesToSchema( entity, _definition.Identifier );

      internal void Accept( IEntity entity, SchemaEntity parent, SchemaContext context )
      {
         _instance.AssertInvokedWithinDispatcherContext( nameof( Accept ) );

         // A type mismatch only marks this entry incomplete; its previous binding and its children
         // stay as they were.
         if ( !IsOfDefinedType( entity ) )
         {
            IsComplete = false;
            return;
         }

         Entity = entity;

         if ( context.IsUpdatingPropertiesOnly )
         {
            // Only dirty properties that the instance monitors are reported, so an entity whose
            // monitored flags are all clear adds nothing.
            var flags = entity.DirtyFlags & _instance.EntityPropertiesToMonitor;
            if ( entity.IsDirty && flags != Property.None )
               context.AddDirtyEntity( this, flags );

            var function = entity as IFunction;
            if ( function != null && function.ResultCache != null && !function.ResultCache.IsEmpty )
               context.AddInvocationResults( this, function.ResultCache );
         }

         var node = entity as INode;
         if ( node == null )
         {
            IsComplete = true;
            return;
         }

         var children = node.Children.ToArray();
         // A node that has no children yet, where the schema expects some, is handed to the
         // context so that its children can be queried.
         if ( children.Length == 0 && ( _children.Length > 0 || _definition.IsArray ) )
            context.AddQueryableNode( node );

         var complete = true;
         foreach ( var child in _children )
         {
            var match = children.FirstOrDefault( item => item.Identifier.Name == child._definition.Identifier );
            if ( match != null )
               child.Accept( match, this, context );
            else
               child.Discard();

            // A missing required child makes this entry incomplete; a missing optional child does
            // not.
            complete &= ( child.IsComplete || child._definition.IsOptional );
         }

         // The template is the first wildcard entry, or for an array the first child entry of any
         // kind.
         var template = ( _definition.Children ?? new SchemaDefinition.Entity[0] )
            .FirstOrDefault( child => child.IsWildcard || _definition.IsArray );
         if ( template != null )
         {
            // Each node child not bound to a fixed child gets a template instance keyed by its
            // identifier number. Instances are created once and reused on later calls, and only
            // newly created array instances are reported.
            foreach ( var item in children.Where( item => _children.All( child => child.Entity != item ) ) )
            {
               SchemaEntity instance;
               if ( !_instances.TryGetValue( item.Identifier.Number, out instance ) )
               {
                  instance = new SchemaEntity( _instance, template, this );
                  _instances.Add( item.Identifier.Number, instance );
                  if ( _definition.IsArray )
                     context.AddArrayInstance( this, instance );
               }

               instance.Accept( item, this, context );
            }
         }

         // Template instances play no part in completeness.
         IsComplete = complete;
      }

      private IEnumerable<SchemaEntity> Children => _children.Concat( _instances.Values );

      private bool IsOfDefinedType( IEntity entity )
      {
         var type = _definition.Type;
         if ( type == null )
            return true;

         var actual = SchemaDefinition.GetEntityType( entity );
         // A definition without a type accepts any entity, and an array definition matches a node.
         return ( type == SchemaDefinition.EntityType.Array ? actual == SchemaDefinition.EntityType.Node : actual == type );
      }

      #region INTERNAL INVARIANTS
      private readonly SchemaInstance _instance;
      private readonly SchemaDefinition.Entity _definition;
      private readonly SchemaEntity _parent;
      private readonly SchemaEntity[] _children;
      /// <summary>
      /// Template instances keyed by identifier number; they are kept until Discard.
      /// </summary>
      private readonly Dictionary<int, SchemaEntity> _instances = new Dictionary<int, SchemaEntity>();
      #endregion
   }
}
