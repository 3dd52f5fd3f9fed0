namespace Ember.Dtd.Glow
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using Ember.Ber;
  using Ember.Ber.Extensions;
  using Ember.Dtd.Glow.Extensions;

  /// <summary>
  /// A GLOW Parameter element.
  /// </summary>
  public sealed class Parameter : ElementWithChildren
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Parameter"/> class.
    /// </summary>
    /// <param name="path">The parameter OID path.</param>
    /// <param name="command">An optional command to include.</param>
    public Parameter(int[] path, Command command = null)
      : base(path)
    {
      // A null command skips Reparent, so the parameter is built without one.
      if (command != null)
      {
        command.Reparent(this);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Parameter"/> class.
    /// </summary>
    /// <param name="number">The parameter number.</param>
    /// <param name="command">An optional command to include.</param>
    public Parameter(int number, Command command = null)
      : this(null, number, command)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Parameter"/> class. For
    /// internal use only.
    /// </summary>
    /// <param name="parent">The parent element.</param>
    /// <param name="number">The element number.</param>
    /// <param name="command">An optional command to include.</param>
    public Parameter(Node parent, int number, Command command = null)
      : base(parent, number)
    {
      // As above, a null command means no Reparent call.
      if (command != null)
      {
        command.Reparent(this);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Parameter"/> class. For
    /// use only by the decoder.
    /// </summary>
    /// <param name="parent">The parent element.</param>
    /// <param name="isQualified">Whether element is qualified or not.</param>
    internal Parameter(
      ElementWithChildren parent,
      bool isQualified)
      : base(parent, isQualified)
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the parameter identifier.
    /// </summary>
    public string Identifier { get; set; }

    /// <summary>
    /// Gets or sets the parameter description.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the parameter current value.
    /// </summary>
    public Value Value { get; set; }

    /// <summary>
    /// Gets or sets the parameter minimum value.
    /// </summary>
    public Value Minimum { get; set; }

    /// <summary>
    /// Gets or sets the parameter maximum value.
    /// </summary>
    public Value Maximum { get; set; }

    /// <summary>
    /// Gets or sets the degree of access to the parameter value.
    /// </summary>
    public Access? Access { get; set; }

    /// <summary>
    /// Gets or sets the display format for the value.
    /// </summary>
    public string Format { get; set; }

    /// <summary>
    /// Gets or sets the display format conversion factor.
    /// </summary>
    public long? Factor { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the provider can be accessed.
    /// </summary>
    public bool? IsOnline { get; set; }

    /// <summary>
    /// Gets or sets the default parameter value.
    /// </summary>
    public Value Default { get; set; }

    /// <summary>
    /// Gets or sets the value type.
    /// </summary>
    public ParameterType? Type { get; set; }

    /// <summary>
    /// Gets or sets the stream identifier.
    /// </summary>
    public long? StreamIdentifier { get; set; }

    /// <summary>
    /// Gets or sets the parameter schema identifiers.
    /// </summary>
    public string SchemaIdentifiers { get; set; }

    /// <summary>
    /// Gets or sets the enumerations.
    /// </summary>
    public StringIntegerPair[] Enumeration { get; set; }

    /// <summary>
    /// Gets or sets the stream descriptor.
    /// </summary>
    public StreamDescription StreamDescriptor { get; set; }

    /// <summary>
    /// Gets or sets the formula.
    /// </summary>
    public Formula? Formula { get; set; }

    /// <summary>
    /// Gets or sets the parameter template reference.
    /// </summary>
    public int[] TemplateReference { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance has content.
    /// </summary>
    public bool HasContent
    {
        get
        {
            // Reference properties such as Value, Minimum, Maximum and Default are tested against
            // null only, as are the nullable value types. So false, zero or any assigned Formula
            // still counts as content.
            return this.Identifier != null ||
                this.Description != null ||
                this.Value != null ||
                this.Minimum != null ||
                this.Maximum != null ||
                this.Access != null ||
                this.Format != null ||
                this.Factor != null ||
                this.IsOnline != null ||
                this.Formula != null ||
                this.Default != null ||
                this.Type != null ||
                this.StreamIdentifier != null ||
                this.Enumeration != null ||
                this.StreamDescriptor != null ||
                this.TemplateReference != null ||
                this.SchemaIdentifiers != null;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns a string that represents the current <see cref="Parameter"/>.
    /// </summary>
    /// <returns>
    /// A string that represents the current <see cref="Parameter"/>.
    /// </returns>
    public override string ToString()
    {
        return string.Format(
            "Parameter (Number = {0}, IsQualified = {1})",
            this.Number,
            this.IsQualified);
    }

    /// <summary>
    /// Accepts the specified element visitor.
    /// </summary>
    /// <typeparam name="TState">Type of the state.</typeparam>
    /// <typeparam name="TResult">Type of the result.</typeparam>
    /// <param name="visitor">The element visitor.</param>
    /// <param name="state">The state.</param>
    /// <returns>The visitor result.</returns>
    public override TResult Accept<TState, TResult>(
        IElementVisitor<TState, TResult> visitor,
        TState state)
    {
      // Passing this selects the Visit overload for Parameter, giving the visitor the concrete
      // type.
      return visitor.Visit(this, state);
    }

    /// <summary>
    /// Encodes the specified output.
    /// </summary>
    /// <param name="output">The output.</param>
    /// <param name="outerTag">The outer tag.</param>
    [SuppressMessage(
        "Microsoft.Design",
        "CA1062:ValidateArgumentsOfPublicMethods",
        MessageId = "1",
        Justification = "See https://github.com/emberplus/libember/issues/284")]
    protected override void Encode(Encoder output, Tag outerTag)
    {
        // A qualified parameter writes its full Path and an unqualified one only its Number.
        // Contents then children follow in the same order in both branches, each under its own
        // form's tags.
        if (this.IsQualified)
        {
            output.WriteEnterContainer(
                outerTag,
                Tags.Type.QualifiedParameter);
            output.Write(Tags.QualifiedParameter.Path, this.Path);
            this.EncodeContents(output, Tags.QualifiedParameter.Contents);
            this.EncodeChildren(output, Tags.QualifiedParameter.Children);
            // This pairs with the WriteEnterContainer above. Each branch enters and leaves exactly
            // one container.
            output.WriteLeaveContainer();
        }
        else
        {
            output.WriteEnterContainer(outerTag, Tags.Type.Parameter);
            // An unqualified parameter is identified only by this Number, which is relative to
            // whatever container encloses it.
            output.Write(Tags.Parameter.Number, this.Number);
            this.EncodeContents(output, Tags.Parameter.Contents);
            this.EncodeChildren(output, Tags.Parameter.Children);
            output.WriteLeaveContainer();
        }
    }

    /// <summary>
    /// Encodes the element contents.
    /// </summary>
    /// <param name="output">The encoder output.</param>
    /// <param name="outerTag">The contents tag.</param>
    [SuppressMessage(
        "Microsoft.Design",
        "CA1062:ValidateArgumentsOfPublicMethods",
        MessageId = "1",
        Justification = "See https://github.com/emberplus/libember/issues/284")]
    private void EncodeContents(Encoder output, Tag outerTag)
    {
      // HasContent tests exactly the seventeen properties written below. A field added to one list
      // but not the other is lost whenever it is the only one set.
      if (!this.HasContent)
      {
        return;
      }

      // The contents go in a BER SET, so each field is identified by its context tag rather than
      // its position.
      output.WriteEnterContainer(outerTag, UniversalType.Set);
      output.Write(Tags.ParameterContents.Identifier, this.Identifier);
      output.Write(Tags.ParameterContents.Description, this.Description);
      output.Write(
        Tags.ParameterContents.Value,
        this.Value);
      output.Write(
        Tags.ParameterContents.Minimum,
        this.Minimum);
      output.Write(
        Tags.ParameterContents.Maximum,
        this.Maximum);
      output.Write(
        Tags.ParameterContents.Access,
        this.Access);
      output.Write(Tags.ParameterContents.Format, this.Format);
      output.Write(Tags.ParameterContents.Factor, this.Factor);
      output.Write(Tags.ParameterContents.IsOnline, this.IsOnline);
      // Formula is a nullable value type, so any assigned value, including its default, counts as
      // set.
      output.Write(
        Tags.ParameterContents.Formula,
        this.Formula);
      output.Write(
        Tags.ParameterContents.Default,
        this.Default);
      output.Write(
        Tags.ParameterContents.Type,
        this.Type);
      output.Write(
        Tags.ParameterContents.StreamIdentifier,
        this.StreamIdentifier);
      // The enumeration is written under the EnumMap tag. Unlike the other fields, it is passed an
      // explicit Tags.Type.StringIntegerCollection type.
      output.Write(
        Tags.ParameterContents.EnumMap,
        this.Enumeration,
        Tags.Type.StringIntegerCollection);
      output.Write(
        Tags.ParameterContents.StreamDescriptor,
        this.StreamDescriptor);
      output.Write(
        Tags.ParameterContents.SchemaIdentifiers,
        this.SchemaIdentifiers);
      output.Write(
        Tags.ParameterContents.TemplateReference,
        this.TemplateReference);
      // This closes the contents set. When HasContent is false nothing is entered, so the early
      // return leaves no container open.
      output.WriteLeaveContainer();
    }
    #endregion
  }
}
