namespace Ember.Dtd.Glow
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using Ember.Ber;
  using Ember.Ber.Extensions;
  using Ember.Dtd.Glow.Extensions;

  /// <summary>
  /// A GLOW Matrix element.
  /// </summary>
  public sealed class Matrix : ElementWithChildren
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Matrix"/> class.
    /// </summary>
    /// <param name="path">The matrix OID path.</param>
    /// <param name="command">An optional command to include.</param>
    public Matrix(int[] path, Command command = null)
        : base(path)
    {
      // A null command skips Reparent, so the matrix is built without one.
      if (command != null)
      {
        command.Reparent(this);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Matrix"/> class.
    /// </summary>
    /// <param name="number">The matrix number.</param>
    /// <param name="command">An optional command to include.</param>
    public Matrix(int number, Command command = null)
      : this(null, number, command)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Matrix"/> class. For
    /// internal use only.
    /// </summary>
    /// <param name="parent">The parent element.</param>
    /// <param name="number">The element number.</param>
    /// <param name="command">An optional command to include.</param>
    public Matrix(Node parent, int number, Command command = null)
      : base(parent, number)
    {
      // As in the path constructor, a null command means no Reparent call.
      if (command != null)
      {
        command.Reparent(this);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Matrix"/> class. For
    /// use only by the decoder.
    /// </summary>
    /// <param name="parent">The parent element.</param>
    /// <param name="isQualified">Whether element is qualified or not.</param>
    internal Matrix(
      ElementWithChildren parent,
      bool isQualified)
      : base(parent, isQualified)
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the matrix identifier.
    /// </summary>
    public string Identifier { get; set; }

    /// <summary>
    /// Gets or sets the matrix description.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the matrix schema identifiers.
    /// </summary>
    public string SchemaIdentifiers { get; set; }

    /// <summary>
    /// Gets or sets the matrix template reference.
    /// </summary>
    public int[] TemplateReference { get; set; }

    /// <summary>
    /// Gets or sets the kind of matrix.
    /// </summary>
    public MatrixType? Type { get; set; }

    /// <summary>
    /// Gets or sets the addressing mode.
    /// </summary>
    public MatrixAddressingMode? AddressingMode { get; set; }

    /// <summary>
    /// Gets or sets the matrix targets.
    /// </summary>
    public Target[] Targets { get; set; }

    /// <summary>
    /// Gets or sets the matrix sources.
    /// </summary>
    public Source[] Sources { get; set; }

    /// <summary>
    /// Gets or sets the matrix connections.
    /// </summary>
    public Connection[] Connections { get; set; }

    /// <summary>
    /// Gets or sets the targetCount.
    /// </summary>
    public long? TargetCount { get; set; }

    /// <summary>
    /// Gets or sets the sourceCount.
    /// </summary>
    public long? SourceCount { get; set; }

    /// <summary>
    /// Gets or sets the maximum total connects.
    /// </summary>
    public long? MaximumTotalConnects { get; set; }

    /// <summary>
    /// Gets or sets the maximum connects per target.
    /// </summary>
    public long? MaximumConnectsPerTarget { get; set; }

    /// <summary>
    /// Gets or sets the parameters location.
    /// </summary>
    public ParametersLocation? ParametersLocation { get; set; }

    /// <summary>
    /// Gets or sets the labels.
    /// </summary>
    public Label[] Labels { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance has content.
    /// </summary>
    public bool HasContent
    {
        get
        {
            // Only null is tested, so a zero count, an empty label array or a zero-length template
            // reference still makes the contents set appear. Targets, Sources and Connections are
            // left out because they sit outside that set.
            return this.Identifier != null ||
                this.Description != null ||
                this.Type != null ||
                this.AddressingMode != null ||
                this.TargetCount != null ||
                this.SourceCount != null ||
                this.MaximumTotalConnects != null ||
                this.MaximumConnectsPerTarget != null ||
                this.ParametersLocation != null ||
                this.TemplateReference != null ||
                this.Labels != null ||
                this.SchemaIdentifiers != null;
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Returns a string that represents the current <see cref="Matrix"/>.
    /// </summary>
    /// <returns>
    /// A string that represents the current <see cref="Matrix"/>.
    /// </returns>
    public override string ToString()
    {
        return string.Format(
            "Matrix (Number = {0}, IsQualified = {1})",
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
      // Passing this selects the Visit overload for Matrix, giving the visitor the concrete type.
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
        // The qualified form writes the full Path and the unqualified form only the Number. The
        // remaining fields follow in the same order in both branches, each under its own form's
        // tags.
        if (this.IsQualified)
        {
            output.WriteEnterContainer(
                outerTag,
                Tags.Type.QualifiedMatrix);
            output.Write(Tags.QualifiedMatrix.Path, this.Path);
            this.EncodeContents(output, Tags.QualifiedMatrix.Contents);
            this.EncodeChildren(output, Tags.QualifiedMatrix.Children);
            // Targets, sources and connections are written after the children and outside the
            // contents set, which is why HasContent ignores them. A matrix holding only
            // connections still emits them here.
            output.Write(
                Tags.QualifiedMatrix.Targets,
                this.Targets);
            output.Write(
                Tags.QualifiedMatrix.Sources,
                this.Sources);
            output.Write(
                Tags.QualifiedMatrix.Connections,
                this.Connections);
            // This closes the container opened for the qualified matrix. Enter and leave must pair
            // in each branch.
            output.WriteLeaveContainer();
        }
        else
        {
            output.WriteEnterContainer(outerTag, Tags.Type.Matrix);
            output.Write(Tags.Matrix.Number, this.Number);
            this.EncodeContents(output, Tags.Matrix.Contents);
            this.EncodeChildren(output, Tags.Matrix.Children);
            output.Write(
                Tags.Matrix.Targets,
                this.Targets);
            output.Write(
                Tags.Matrix.Sources,
                this.Sources);
            output.Write(
                Tags.Matrix.Connections,
                this.Connections);
            // This closes the container opened for the unqualified matrix.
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
        // HasContent lists exactly the twelve properties written below. Keep both lists in step,
        // or a property set on its own is lost when the contents set is skipped.
        if (!this.HasContent)
        {
            return;
        }

        // A BER SET identifies its members by context tag, so a decoder does not depend on the
        // write order below.
        output.WriteEnterContainer(outerTag, UniversalType.Set);
        output.Write(Tags.MatrixContents.Identifier, this.Identifier);
        output.Write(Tags.MatrixContents.Description, this.Description);
        output.Write(
            Tags.MatrixContents.Type,
            this.Type);
        output.Write(
            Tags.MatrixContents.AddressingMode,
            this.AddressingMode);
        output.Write(
            Tags.MatrixContents.TargetCount,
            this.TargetCount);
        output.Write(
            Tags.MatrixContents.SourceCount,
            this.SourceCount);
        output.Write(
            Tags.MatrixContents.MaximumTotalConnects,
            this.MaximumTotalConnects);
        output.Write(
            Tags.MatrixContents.MaximumConnectsPerTarget,
            this.MaximumConnectsPerTarget);
        output.Write(
            Tags.MatrixContents.ParametersLocation,
            this.ParametersLocation);
        output.Write(
            Tags.MatrixContents.Labels,
            this.Labels);
        output.Write(
            Tags.MatrixContents.SchemaIdentifiers,
            this.SchemaIdentifiers);
        output.Write(
            Tags.MatrixContents.TemplateReference,
            this.TemplateReference);
        // This closes the contents set. When HasContent is false nothing is entered, so the early
        // return leaves no container open.
        output.WriteLeaveContainer();
    }

    #endregion
  }
}
