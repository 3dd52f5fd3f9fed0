/*
 * Gives SchemaDefinition ToXml extension methods that pass the schema and a Stream, TextWriter or
 * StringBuilder target unchanged to the matching SchemaSerializer.ToXml overload.
 */
using System.IO;
using System.Text;
using Lanrotor.Protocol.Framework.Serialization;

namespace Lanrotor.Protocol.Framework.Extensions
{
    public static class SchemaDefinitionExtensions
    {
        public static void ToXml(this SchemaDefinition schema, Stream stream) => SchemaSerializer.ToXml(schema, stream);

        public static void ToXml(this SchemaDefinition schema, TextWriter stream) => SchemaSerializer.ToXml(schema, stream);

        public static void ToXml(this SchemaDefinition schema, StringBuilder sb) => SchemaSerializer.ToXml(schema, sb);
    }
}
