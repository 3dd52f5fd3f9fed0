/*
 * Describes an expected entity tree by identifier and type, and creates live instances of it under
 * a given node. A SchemaDefinition wraps a root Entity, whose single 16-bit Flags field packs
 * optional, value-type and entity-type settings. Nodes are matched against a schema in two ways:
 * their own identifier name equals the schema identifier, or they expose an equal
 * schema-identifier property, found through a property visitor. SchemaDefinitions builds two fixed
 * definitions once, in its static constructor.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Lanrotor.Common;
using Lanrotor.Common.Types;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;
using System.Runtime.Serialization;

namespace Lanrotor.Protocol.Framework
{
   public sealed class SchemaDefinition
   {   
      /// <summary>
      /// The root entity must not be null; its identifier becomes the identifier of the whole
      /// definition.
      /// </summary>
      public SchemaDefinition(SchemaDefinition.Entity root)
      {
         Contract.ArgumentNotNull( root, nameof( root ) );
         Root = root;
      }

      public string Identifier =>
         Root.Identifier;

      /// <summary>
      /// Both arguments are checked before any work is done; if the node does not match this
      /// schema, the call throws instead of returning an instance.
      /// </summary>
      public SchemaInstance CreateInstanceAt( IAgent dispatcher, INode node )
      {
         Contract.ArgumentNotNull( dispatcher, nameof( dispatcher ) );
         Contract.ArgumentNotNull( node, nameof( node ) );

         var path = new ObjectIdentifier( node );
         // The instance depth is the node's path length plus one, which leaves room for one level
         // below the node. The instance is built before the applicability check, so on a mismatch
         // it is dropped unused.
         var definition = new SchemaInstance( dispatcher, Root, path.Count + 1, path );
         if ( AppliesToSchema( node ) )
            return definition;
         throw new InvalidOperationException( $"The node does not support schema {Identifier}." );
      }

      public bool AppliesToSchema( IEntity entity ) =>
         AppliesToSchema( entity, Root.Identifier );

      /// <summary>
      /// Matching short-circuits on the entity's own identifier name and only falls back to the
      /// property visit when the names differ.
      /// </summary>
      public static bool AppliesToSchema( IEntity entity, string schema )
      {
         Contract.ArgumentNotNull( entity, nameof( entity ) );

         return AppliesToSchemaValidator.Invoke( entity, schema );
      }

      /// <summary>
      /// The type comes from a visitor dispatch on the entity's runtime interface, so only Node,
      /// Parameter, Matrix or Function can be returned, never Array.
      /// </summary>
      public static EntityType GetEntityType( IEntity entity )
      {
         Contract.ArgumentNotNull( entity, nameof( entity ) );

         return EntityTypeResolver.Invoke( entity );
      }

      internal Entity Root { get; }

      /// <summary>
      /// Flags starts at 0xFF: optional bit clear, and both nibbles at 0xF, which the getters below
      /// read as no value type and no entity type.
      /// </summary>
      [DataContract]
      public sealed class Entity
      {
         #region ENTITY FLAGS
         /*
            Bit    8      OPTIONAL
            Bit   7..4    VALUE TYPE (NONE = 0xF)
            Bit   3..0    TYPE (NONE = 0xF)
         */
         [DataMember]
         internal UInt16 Flags { get; set; } = 0xFF;
         #endregion

         /// <summary>
         /// The dictionary is built on first access from whatever MetaData holds then; an absent
         /// array gives an empty dictionary, and later changes to MetaData are not reflected.
         /// </summary>
         public Entity() =>
            _metaDataDictionary = new Lazy<MetaDataDictionary>(
               () => MetaData == null ?
                  new MetaDataDictionary() :
                  new MetaDataDictionary(MetaData.Select( meta => meta.ToMetaData() ).ToArray())
            );

         [DataMember]
         public string Identifier { get; set; }

         [DataMember]
         public Entity[] Children { get; set; }

         [DataMember]
         public MetaDataContract[] MetaData { get; set; }

         public bool IsOptional
         { 
            // Setting IsOptional on the default 0xFF gives 0x1FF, and (0x1FF >> 8) & 1 reads back
            // as 1.
            get { return (((Flags >> 8) & 0x01) == 1); }
            set 
            { 
               if ( value )
                  Flags |= 0x100;
               else
                  Flags &= 0xFEFF; 
            }
         }

         public VariantType? ValueType
         {
            get
            {
               // A nibble of 0x0F means unset, so a null value type cannot be told apart from a
               // stored value of 15.
               int value = (Flags >> 4) & 0x0F;
               return ( value == 0x0F ? null : (VariantType?) value );
            }
            set 
            { 
               if ( value == null )
                  Flags |= 0xF0;
               else 
               {
                  // The old nibble is cleared before the new one is ORed in; without the mask,
                  // bits would merge, e.g. 0xFF with value 3 would stay 0xFF instead of becoming
                  // 0x3F.
                  Flags &= 0xFF0F;
                  Flags |= (UInt16) ((UInt16) value << 4);
               }
            }
         }

         public EntityType? Type
         {
            get
            {
               // Type lives in the low nibble; the default 0xFF gives 0x0F here, which is read as
               // null.
               int value = Flags & 0x0F;
               return ( value == 0x0F ? null : (EntityType?) value );
            }
            set
            {
               if ( value == null )
                  Flags |= 0x0F;
               else
               {
                  // Setting Array (4) on 0xFF clears the low nibble to 0xF0, then ORs in 4 to give
                  // 0xF4, which reads back as Array.
                  Flags &= 0xFFF0;
                  Flags |= (Byte) value;
               }
            }
         }
         
         public bool IsArray => Type == EntityType.Array;

         /// <summary>
         /// A wildcard is any entity whose identifier is exactly "*".
         /// </summary>
         public bool IsWildcard => ( Identifier == "*" );

         internal bool HasMetaData => ( MetaData != null );

         internal IMetaDataDictionary MetaDataDictionary =>
            _metaDataDictionary.Value;

         #region PRIVATE INVARIANTS
         /// <summary>
         /// Not a data member, so deserialization does not restore it; OnDeserializing recreates
         /// it.
         /// </summary>
         private Lazy<MetaDataDictionary> _metaDataDictionary;

         /// <summary>
         /// The data contract serializer does not run the constructor, so without this hook the
         /// lazy field would stay null and MetaDataDictionary would throw.
         /// </summary>
         [OnDeserializing]
         private void OnDeserializing( StreamingContext context ) =>
            _metaDataDictionary = new Lazy<MetaDataDictionary>(
               () => MetaData == null ?
                  new MetaDataDictionary() :
                  new MetaDataDictionary(MetaData.Select( meta => meta.ToMetaData() ).ToArray())
            );
         #endregion
      }

      /// <summary>
      /// Members take values 0 to 4, so each fits in the low nibble of Flags without reaching the
      /// 0x0F unset marker.
      /// </summary>
      [DataContract]
      public enum EntityType : byte
      {
         [EnumMember]
         Node,

         [EnumMember]
         Parameter,

         [EnumMember]
         Matrix,

         [EnumMember]
         Function,

         [EnumMember]
         Array
      }

      #region ENTITY TYPE RESOLVE
      /// <summary>
      /// A stateless struct visitor; it uses Unit as a dummy state and maps each entity interface
      /// to its enum member.
      /// </summary>
      private struct EntityTypeResolver : IEntityVisitor<Unit, EntityType>
      {
         public static EntityType Invoke( IEntity entity ) =>
            entity.Accept<Unit, EntityType>( new EntityTypeResolver(), Unit.Ignore );

         EntityType IEntityVisitor<Unit, EntityType>.Visit( IParameter entity, Unit state ) => 
            EntityType.Parameter;
         
         EntityType IEntityVisitor<Unit, EntityType>.Visit( IFunction entity, Unit state ) => 
            EntityType.Function;
         
         EntityType IEntityVisitor<Unit, EntityType>.Visit( IMatrixNode entity, Unit state ) => 
            EntityType.Matrix;

         EntityType IEntityVisitor<Unit, EntityType>.Visit( INode entity, Unit state ) =>
            EntityType.Node;
      }
      #endregion

      #region AAPLIES TO SCHEMA: VALIDATOR
      /// <summary>
      /// Each Invoke call uses a new validator, so the result of one check never carries over into
      /// another.
      /// </summary>
      private sealed class AppliesToSchemaValidator : IEntityPropertyVisitor
      {
         public static bool Invoke( IEntity entity, string identifier )
         {
            // A direct identifier name match is enough, and the property visit is skipped.
            if ( entity.Identifier.Name == identifier )
               return true;

            var validator = new AppliesToSchemaValidator( identifier );
            // Only the schema identifier property is requested; the string overload records
            // whether its value equals the wanted identifier.
            entity.Visit( validator, Drivers.Property.SchemaIdentifier );
            return ( validator._applies );
         }
         
         private AppliesToSchemaValidator( string identifier )
         {
            _identifier = identifier;
            _applies = false;
         }

         private readonly string _identifier;
         private bool _applies;
         
         void IEntityPropertyVisitor.AddProperty( Drivers.Property property, string value )
         {
            // Each string call overwrites the result, so if the property is reported more than
            // once, the last value decides.
            if ( property == Drivers.Property.SchemaIdentifier )
               _applies = ( _identifier == value );
         }

         /// <summary>
         /// The other value kinds cannot carry a schema identifier, so they are ignored.
         /// </summary>
         void IEntityPropertyVisitor.AddProperty( Drivers.Property property, bool value ) {}
         void IEntityPropertyVisitor.AddProperty( Drivers.Property property, long value ) {}
         void IEntityPropertyVisitor.AddProperty( Drivers.Property property, double value ) {}
         void IEntityPropertyVisitor.AddProperty( Drivers.Property property, byte[] value ) {}
         void IEntityPropertyVisitor.AddProperty( Drivers.Property property, IEnumerable<string> enumeration ) {}
         void IEntityPropertyVisitor.AddProperty( Drivers.Property property, IEnumerable<Tuple<int, string>> enumeration ) {}
      }
      #endregion
   }

   #region SCHEMA DEFINITIONS
   public static class SchemaDefinitions
   {
      public static readonly SchemaDefinition Identity;
      public static readonly SchemaDefinition DateTime;

      /// <summary>
      /// Runs once, before the first access to either field, so both definitions are shared by
      /// every caller.
      /// </summary>
      static SchemaDefinitions() 
      {
         var se = new SchemaDefinition.Entity(); 
         se.Identifier = "de.l-s-b.emberplus.identity";
         // Serial and role are optional; version has no value type set, so its flags keep the
         // unset 0xF nibble.
         se.Children = new SchemaDefinition.Entity[] 
            { 
               new SchemaDefinition.Entity() { Identifier = "product", ValueType = VariantType.String },
               new SchemaDefinition.Entity() { Identifier = "company", ValueType = VariantType.String },
               new SchemaDefinition.Entity() { Identifier = "version" },
               new SchemaDefinition.Entity() { Identifier = "serial", IsOptional = true, ValueType = VariantType.String },
               new SchemaDefinition.Entity() { Identifier = "role", IsOptional = true, ValueType = VariantType.String }
            };
         Identity = new SchemaDefinition( se );
                  
         // A single leaf entity with a string value type and no children.
         DateTime = new SchemaDefinition
         ( 
            new SchemaDefinition.Entity()
            {
               Identifier = "de.l-s-b.emberplus.datetime", 
               ValueType = VariantType.String,
            }
         );
      }
   }
   #endregion
}
