/*
 * Names every tag the GLOW processors compare against, so that code reads
 * Tags.StreamEntry.StreamValue instead of a class and a number. Type tags are in Type as
 * ApplicationType values, and each nested class after it gives the field tags of one GLOW type,
 * all built by ContextTag. Field numbers start again at 0 in every type, so one Tag value such as
 * CONTEXT 0 means a different field in each type. A processor must therefore know which type it is
 * in before it can read a tag.
 */
using Ember.Ber;

namespace Ember.Dtd.Glow
{
    /// <summary>
    /// The tags of the GLOW DTD. Types are APPLICATION tags; every field, and each item of a
    /// collection, is a CONTEXT tag numbered in the order the DTD declares the fields. Field tags
    /// are in primitive form, as the decoder reports them in explicit tagging.
    /// </summary>
    internal static class Tags
    {
        /// <summary>
        /// This is the one tag here built directly with the APPLICATION class rather than as an
        /// ApplicationType; its number 0 is not used by any entry of Type.
        /// </summary>
        public static readonly Tag Root = new Tag(Class.Application, 0);

        /// <summary>
        /// Every collection item is wrapped in CONTEXT 0, so this value equals Parameter.Number,
        /// Node.Number and every other field tag numbered 0; the stream collection processor checks
        /// the item's type as well as this tag.
        /// </summary>
        public static readonly Tag CollectionItem = ContextTag(0);

        /// <summary>
        /// Shared by all nested classes; a nested class may call a private member of the class that
        /// encloses it.
        /// </summary>
        private static Tag ContextTag(int number)
        {
            return new Tag(Class.ContextSpecific, number);
        }

        /// <summary>
        /// APPLICATION numbers 1 to 25, one per GLOW type with none repeated; e.g. an entry of a
        /// stream collection arrives as APPLICATION 5 inside a CONTEXT 0 item.
        /// </summary>
        public static class Type
        {
            public static readonly ApplicationType Parameter = new ApplicationType(1);
            public static readonly ApplicationType Command = new ApplicationType(2);
            public static readonly ApplicationType Node = new ApplicationType(3);
            public static readonly ApplicationType ElementCollection = new ApplicationType(4);
            public static readonly ApplicationType StreamEntry = new ApplicationType(5);
            public static readonly ApplicationType StreamCollection = new ApplicationType(6);
            public static readonly ApplicationType StringIntegerPair = new ApplicationType(7);
            public static readonly ApplicationType StringIntegerCollection = new ApplicationType(8);
            public static readonly ApplicationType QualifiedParameter = new ApplicationType(9);
            public static readonly ApplicationType QualifiedNode = new ApplicationType(10);
            public static readonly ApplicationType RootElementCollection = new ApplicationType(11);
            public static readonly ApplicationType StreamDescription = new ApplicationType(12);
            public static readonly ApplicationType Matrix = new ApplicationType(13);
            public static readonly ApplicationType Target = new ApplicationType(14);
            public static readonly ApplicationType Source = new ApplicationType(15);
            public static readonly ApplicationType Connection = new ApplicationType(16);
            public static readonly ApplicationType QualifiedMatrix = new ApplicationType(17);
            public static readonly ApplicationType Label = new ApplicationType(18);
            public static readonly ApplicationType Function = new ApplicationType(19);
            public static readonly ApplicationType QualifiedFunction = new ApplicationType(20);
            public static readonly ApplicationType TupleItemDescription = new ApplicationType(21);
            public static readonly ApplicationType Invocation = new ApplicationType(22);
            public static readonly ApplicationType InvocationResult = new ApplicationType(23);
            public static readonly ApplicationType Template = new ApplicationType(24);
            public static readonly ApplicationType QualifiedTemplate = new ApplicationType(25);
        }

        /// <summary>
        /// Parameter, Node, Matrix and Function all use CONTEXT 0 for the number, 1 for the
        /// contents and 2 for the children.
        /// </summary>
        public static class Parameter
        {
            public static readonly Tag Number = ContextTag(0);
            public static readonly Tag Contents = ContextTag(1);
            public static readonly Tag Children = ContextTag(2);
        }

        /// <summary>
        /// Same numbers as Parameter, with the path taking the number's place at CONTEXT 0;
        /// QualifiedNode, QualifiedMatrix, QualifiedFunction and QualifiedTemplate match their
        /// plain forms in the same way.
        /// </summary>
        public static class QualifiedParameter
        {
            public static readonly Tag Path = ContextTag(0);
            public static readonly Tag Contents = ContextTag(1);
            public static readonly Tag Children = ContextTag(2);
        }

        /// <summary>
        /// Numbers run from 0 to 18, but 11 is not declared, so every field from Default on is one
        /// higher than its place in this list; e.g. Type is CONTEXT 13.
        /// </summary>
        public static class ParameterContents
        {
            public static readonly Tag Identifier = ContextTag(0);
            public static readonly Tag Description = ContextTag(1);
            public static readonly Tag Value = ContextTag(2);
            public static readonly Tag Minimum = ContextTag(3);
            public static readonly Tag Maximum = ContextTag(4);
            public static readonly Tag Access = ContextTag(5);
            public static readonly Tag Format = ContextTag(6);
            public static readonly Tag Enumeration = ContextTag(7);
            public static readonly Tag Factor = ContextTag(8);
            public static readonly Tag IsOnline = ContextTag(9);
            public static readonly Tag Formula = ContextTag(10);
            public static readonly Tag Default = ContextTag(12);
            public static readonly Tag Type = ContextTag(13);
            public static readonly Tag StreamIdentifier = ContextTag(14);
            public static readonly Tag EnumMap = ContextTag(15);
            public static readonly Tag StreamDescriptor = ContextTag(16);
            public static readonly Tag SchemaIdentifiers = ContextTag(17);
            public static readonly Tag TemplateReference = ContextTag(18);
        }

        /// <summary>
        /// A command has no contents set; its Number, DirFieldMask and Invocation fields sit
        /// directly at CONTEXT 0 to 2.
        /// </summary>
        public static class Command
        {
            public static readonly Tag Number = ContextTag(0);
            public static readonly Tag DirFieldMask = ContextTag(1);
            public static readonly Tag Invocation = ContextTag(2);
        }

        public static class Node
        {
            public static readonly Tag Number = ContextTag(0);
            public static readonly Tag Contents = ContextTag(1);
            public static readonly Tag Children = ContextTag(2);
        }

        public static class QualifiedNode
        {
            public static readonly Tag Path = ContextTag(0);
            public static readonly Tag Contents = ContextTag(1);
            public static readonly Tag Children = ContextTag(2);
        }

        /// <summary>
        /// Node contents use 0 to 5 with no gap; here CONTEXT 2 means IsRoot, whereas in
        /// ParameterContents it means Value.
        /// </summary>
        public static class NodeContents
        {
            public static readonly Tag Identifier = ContextTag(0);
            public static readonly Tag Description = ContextTag(1);
            public static readonly Tag IsRoot = ContextTag(2);
            public static readonly Tag IsOnline = ContextTag(3);
            public static readonly Tag SchemaIdentifiers = ContextTag(4);
            public static readonly Tag TemplateReference = ContextTag(5);
        }

        /// <summary>
        /// Read by StreamEntryProcessor: CONTEXT 0 carries the integer identifier and CONTEXT 1 the
        /// value, whatever its kind.
        /// </summary>
        public static class StreamEntry
        {
            public static readonly Tag StreamIdentifier = ContextTag(0);
            public static readonly Tag StreamValue = ContextTag(1);
        }

        /// <summary>
        /// Read by StringIntegerPairProcessor: CONTEXT 0 carries the string and CONTEXT 1 the
        /// integer.
        /// </summary>
        public static class StringIntegerPair
        {
            public static readonly Tag EntryString = ContextTag(0);
            public static readonly Tag EntryInteger = ContextTag(1);
        }

        /// <summary>
        /// Format is CONTEXT 0 and Offset is CONTEXT 1.
        /// </summary>
        public static class StreamDescription
        {
            public static readonly Tag Format = ContextTag(0);
            public static readonly Tag Offset = ContextTag(1);
        }

        /// <summary>
        /// After the shared number, contents and children, a matrix adds targets, sources and
        /// connections at CONTEXT 3 to 5.
        /// </summary>
        public static class Matrix
        {
            public static readonly Tag Number = ContextTag(0);
            public static readonly Tag Contents = ContextTag(1);
            public static readonly Tag Children = ContextTag(2);
            public static readonly Tag Targets = ContextTag(3);
            public static readonly Tag Sources = ContextTag(4);
            public static readonly Tag Connections = ContextTag(5);
        }

        public static class QualifiedMatrix
        {
            public static readonly Tag Path = ContextTag(0);
            public static readonly Tag Contents = ContextTag(1);
            public static readonly Tag Children = ContextTag(2);
            public static readonly Tag Targets = ContextTag(3);
            public static readonly Tag Sources = ContextTag(4);
            public static readonly Tag Connections = ContextTag(5);
        }

        /// <summary>
        /// Number 9 is not declared, so Labels is CONTEXT 10, SchemaIdentifiers 11 and
        /// TemplateReference 12, each one past its place in this list.
        /// </summary>
        public static class MatrixContents
        {
            public static readonly Tag Identifier = ContextTag(0);
            public static readonly Tag Description = ContextTag(1);
            public static readonly Tag Type = ContextTag(2);
            public static readonly Tag AddressingMode = ContextTag(3);
            public static readonly Tag TargetCount = ContextTag(4);
            public static readonly Tag SourceCount = ContextTag(5);
            public static readonly Tag MaximumTotalConnects = ContextTag(6);
            public static readonly Tag MaximumConnectsPerTarget = ContextTag(7);
            public static readonly Tag ParametersLocation = ContextTag(8);
            public static readonly Tag Labels = ContextTag(10);
            public static readonly Tag SchemaIdentifiers = ContextTag(11);
            public static readonly Tag TemplateReference = ContextTag(12);
        }

        /// <summary>
        /// A single field, Number, at CONTEXT 0.
        /// </summary>
        public static class Signal
        {
            public static readonly Tag Number = ContextTag(0);
        }

        /// <summary>
        /// Four fields at CONTEXT 0 to 3, in the order target, sources, operation, disposition.
        /// </summary>
        public static class Connection
        {
            public static readonly Tag Target = ContextTag(0);
            public static readonly Tag Sources = ContextTag(1);
            public static readonly Tag Operation = ContextTag(2);
            public static readonly Tag Disposition = ContextTag(3);
        }

        /// <summary>
        /// BasePath is CONTEXT 0 and Description is CONTEXT 1.
        /// </summary>
        public static class Label
        {
            public static readonly Tag BasePath = ContextTag(0);
            public static readonly Tag Description = ContextTag(1);
        }

        public static class Function
        {
            public static readonly Tag Number = ContextTag(0);
            public static readonly Tag Contents = ContextTag(1);
            public static readonly Tag Children = ContextTag(2);
        }

        public static class QualifiedFunction
        {
            public static readonly Tag Path = ContextTag(0);
            public static readonly Tag Contents = ContextTag(1);
            public static readonly Tag Children = ContextTag(2);
        }

        /// <summary>
        /// Arguments and Result at CONTEXT 2 and 3 follow the identifier and description, which sit
        /// at 0 and 1 as in the other contents sets.
        /// </summary>
        public static class FunctionContents
        {
            public static readonly Tag Identifier = ContextTag(0);
            public static readonly Tag Description = ContextTag(1);
            public static readonly Tag Arguments = ContextTag(2);
            public static readonly Tag Result = ContextTag(3);
        }

        /// <summary>
        /// Read by TupleItemDescriptionProcessor; the type comes first at CONTEXT 0 and the name
        /// second at CONTEXT 1.
        /// </summary>
        public static class TupleItemDescription
        {
            public static readonly Tag Type = ContextTag(0);
            public static readonly Tag Name = ContextTag(1);
        }

        public static class Invocation
        {
            public static readonly Tag InvocationId = ContextTag(0);
            public static readonly Tag Arguments = ContextTag(1);
        }

        /// <summary>
        /// Like Invocation, this has InvocationId at CONTEXT 0, followed by Success at 1 and Result
        /// at 2.
        /// </summary>
        public static class InvocationResult
        {
            public static readonly Tag InvocationId = ContextTag(0);
            public static readonly Tag Success = ContextTag(1);
            public static readonly Tag Result = ContextTag(2);
        }

        /// <summary>
        /// Number is CONTEXT 0, Element 1 and Description 2; QualifiedTemplate changes only CONTEXT
        /// 0, which becomes the path.
        /// </summary>
        public static class Template
        {
            public static readonly Tag Number = ContextTag(0);
            public static readonly Tag Element = ContextTag(1);
            public static readonly Tag Description = ContextTag(2);
        }

        public static class QualifiedTemplate
        {
            public static readonly Tag Path = ContextTag(0);
            public static readonly Tag Element = ContextTag(1);
            public static readonly Tag Description = ContextTag(2);
        }
    }
}
