/*
 * Defines the string constants that name each node tag and each attribute for the model's
 * serialization, so code refers to names such as Tag.Matrix.TargetCount instead of repeating
 * literals. The top-level constants name the node kinds. Each nested struct groups the attribute
 * names that go with one kind. No type here has fields beyond constants or has any methods. The
 * same string can appear in more than one group.
 */
namespace EmberPlusView.Model.Serialization
{
    /// <summary>
    /// Has no instance data, so it works purely as a namespace. A nested struct often shares its
    /// name with a tag constant: NodeTag names the tag, while Tag.Node holds that tag's attributes.
    /// </summary>
    internal struct Tag
    {
        #region Node tag definitions

        /// <summary>
        /// Each value is the constant's name without the Tag suffix; for example, ParameterTag is
        /// "Parameter" and RootTag is "Root".
        /// </summary>
        public const string RootTag = "Root";
        public const string NodeTag = "Node";
        public const string TemplateTag = "Template";
        public const string ParameterTag = "Parameter";
        public const string MatrixTag = "Matrix";
        public const string FunctionTag = "Function";
        public const string CommandTag = "Command";
        public const string InvocationResultTag = "InvocationResult";
        public const string StreamCollectionTag = "StreamCollection";
        public const string TupleItemDescriptionTag = "TupleItemDescription";
        public const string ElementCollectionTag = "ElementCollection";

        #endregion Node tag definitions

        #region Node attribute definitions

        /// <summary>
        /// IsRoot names an attribute and is separate from RootTag, which names a tag.
        /// </summary>
        public struct Node
        {
            public const string IsRoot = "IsRoot";
        }

        #endregion Node attribute definitions

        #region Parameter attribute definitions

        /// <summary>
        /// Attribute names for ParameterTag. General names such as Identifier, Value and
        /// Description live in Element rather than being repeated here.
        /// </summary>
        public struct Parameter
        {
            public const string Minimum = "Minimum";
            public const string Maximum = "Maximum";
            public const string Default = "Default";
            public const string Enumeration = "Enumeration";
            public const string Factor = "Factor";
            public const string Format = "Format";
            public const string Offset = "Offset";
            public const string Access = "Access";
            public const string StreamIdentifier = "StreamIdentifier";
            public const string StreamDescriptor = "StreamDescriptor";
        }

        #endregion Parameter attribute definitions

        #region Matrix attribute definitions

        /// <summary>
        /// Attribute names for MatrixTag, split by the comments below into root attributes and
        /// per-collection names.
        /// </summary>
        public struct Matrix
        {
            // Root attributes

            public const string AddressingMode = "AddressingMode";
            public const string TargetCount = "TargetCount";
            public const string SourceCount = "SourceCount";
            public const string MaximumTotalConnects = "MaximumTotalConnects";
            public const string MaximumConnectsPerTarget = "MaximumConnectsPerTarget";
            public const string ParametersLocation = "ParametersLocation";
            public const string LocationKind = "LocationKind";

            // Label child attributes

            public const string Labels = "Labels";
            /// <summary>
            /// Plural and singular names come in pairs from here on: Labels/Label, Targets/Target,
            /// Sources/Source, Connections/Connection.
            /// </summary>
            public const string Label = "Label";
            public const string BasePath = "BasePath";

            // Target child attributes

            public const string Targets = "Targets";
            public const string Target = "Target";

            // Source child attributes

            public const string Sources = "Sources";
            public const string Source = "Source";

            // Connections child attributes

            public const string Connections = "Connections";
            public const string Connection = "Connection";
            public const string Operation = "Operation";
            public const string Disposition = "Disposition";
        }

        #endregion Matrix attribute definitions

        #region Function attribute definitions

        public struct Function
        {
        // Various attributes

            public const string Arguments = "Arguments";
            /// <summary>
            /// Same string as InvocationResult.Result. A bare "Result" therefore does not show
            /// which group it came from, so the surrounding tag has to settle it.
            /// </summary>
            public const string Result = "Result";
        }

        #endregion Function attribute definitions

        #region Command attribute definitions

        public struct Command
        {
            // Various attributes

            public const string DirFieldMask = "DirFieldMask";
            public const string Invocation = "Invocation";
        }

        #endregion Command attribute definitions

        #region Invocation attribute definitions

        public struct InvocationResult
        {
            // Various attributes

            public const string Success = "Success";
            public const string Result = "Result";
        }

        #endregion Invocation attribute definitions

        #region StreamCollection attribute definitions

        public struct StreamCollection
        {
            // Various attributes

            public const string StreamEntry = "StreamEntry";
        }

        #endregion StreamCollection attribute definitions

        #region TupleItemDescription attribute definitions

        /// <summary>
        /// Attribute names for TupleItemDescriptionTag. Its Type has the same value as
        /// Element.Type.
        /// </summary>
        public struct TupleItemDescription
        {
            // Various attributes

            public const string Type = "Type";
            public const string Name = "Name";
        }

        #endregion TupleItemDescription attribute definitions

        #region Element attribute definitions

        /// <summary>
        /// Holds names not tied to any one tag constant above, from Path and Number through
        /// Contents and Children.
        /// </summary>
        public struct Element
        {
            public const string Path = "Path";
            public const string Number = "Number";
            public const string Identifier = "Identifier";
            public const string Description = "Description";
            public const string IsOnline = "IsOnline";
            public const string Value = "Value";
            public const string Type = "Type";
            public const string Contents = "Contents";
            public const string Children = "Children";
        }

        #endregion Element attribute definitions

        #region Template attribute definitions

        /// <summary>
        /// Its Element constant is the string "Element". That string matches the name of the nested
        /// struct Tag.Element but is a separate constant.
        /// </summary>
        public struct Template
        {
            // Various attributes
            public const string Element = "Element";
        }

        #endregion Template attribute definitions
    }
}
