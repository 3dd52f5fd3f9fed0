/*
 * Writes the root entry of a schema definition as indented XML through one shared
 * DataContractSerializer, to a stream, a text writer or a string builder. Each overload checks its
 * target, wraps it in an XmlWriter and passes it to Write, which checks the schema and translates
 * serialization failures.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using Lanrotor.Common.Validation;

namespace Lanrotor.Protocol.Framework.Serialization
{
    /// <summary>
    /// Writes the entity tree of a schema definition as XML through its data contract.
    /// </summary>
    public static class SchemaSerializer
    {
        private static readonly DataContractSerializer s_serializer = new DataContractSerializer(typeof(SchemaDefinition.Entity));

        public static void ToXml(SchemaDefinition schema, Stream stream)
        {
            Contract.ArgumentNotNull(stream, nameof(stream));

            // CloseOutput is false, so disposing the XmlWriter flushes it but leaves the caller's
            // stream open.
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, CloseOutput = false }))
            {
                Write(schema, writer);
            }
        }

        public static void ToXml(SchemaDefinition schema, TextWriter stream)
        {
            Contract.ArgumentNotNull(stream, nameof(stream));

            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, CloseOutput = false }))
            {
                Write(schema, writer);
            }
        }

        public static void ToXml(SchemaDefinition schema, StringBuilder sb)
        {
            Contract.ArgumentNotNull(sb, nameof(sb));

            // Disposing the writer flushes the XML into the builder.
            using (var writer = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true }))
            {
                Write(schema, writer);
            }
        }

        private static void Write(SchemaDefinition schema, XmlWriter writer)
        {
            Contract.ArgumentNotNull(schema, nameof(schema));

            try
            {
                s_serializer.WriteObject(writer, schema.Root);
            }
            catch (Exception e) when (e is SerializationException || e is InvalidDataContractException)
            {
                // Only serialization and data contract errors are wrapped with the schema
                // identifier; any other exception passes through unchanged.
                throw new SchemaSerializationException($"The schema {schema.Identifier} could not be written.", e);
            }
        }
    }
}
