namespace Ember.Dtd.Glow
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using Ember.Ber;
  using Ember.Ber.Extensions;
  using Ember.Dtd.Glow.Extensions;

  /// <summary>
  /// A GLOW Function element.
  /// </summary>
  public sealed class Function : ElementWithChildren
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Function"/> class.
    /// </summary>
    /// <param name="path">The function OID path.</param>
    /// <param name="command">An optional command to include.</param>
    public Function(int[] path, Command command = null)
      : base(path)
    {
      // With a null command no Reparent call is made.
      if (command != null)
      {
        command.Reparent(this);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Function"/> class.
    /// </summary>
    /// <param name="number">The function number.</param>
    /// <param name="command">An optional command to include.</param>
    public Function(int number, Command command = null)
      : this(null, number, command)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Function"/> class. For
    /// internal use only.
    /// </summary>
    /// <param name="parent">The parent element.</param>
    /// <param name="number">The element number.</param>
    /// <param name="command">An optional command to include.</param>
    public Function(Node parent, int number, Command command = null)
      : base(parent, number)
    {
      // As above, a null command means no Reparent call.
      if (command != null)
      {
        command.Reparent(this);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Function"/> class. For
    /// use only by the decoder.
    /// </summary>
    /// <param name="parent">The parent element.</param>
    /// <param name="isQualified">Whether element is qualified or not.</param>
    internal Function(
      ElementWithChildren parent,
      bool isQualified)
      : base(parent, isQualified)
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the function identifier.
    /// </summary>
    public string Identifier { get; set; }

    /// <summary>
    /// Gets or sets the function description.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the argument list of this function.
    /// </summary>
    public TupleItemDescription[] Arguments { get; set; }

    /// <summary>
    /// Gets or sets the result list of this function.
    /// </summary>
    public TupleItemDescription[] Result { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance has content.
    /// </summary>
    public bool HasContent
    {
        get
        {
            // Only null is tested, so zero-length argument or result arrays still count as
            // content.
            return this.Identifier != null ||
                this.Description != null ||
                this.Arguments != null ||
                this.Result != null;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns a string that represents the current <see cref="Function"/>.
    /// </summary>
    /// <returns>
    /// A string that represents the current <see cref="Function"/>.
    /// </returns>
    public override string ToString()
    {
        return string.Format(
            "Function (Number = {0}, IsQualified = {1})",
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
      // Passing this selects the Visit overload for Function, so the visitor gets the concrete
      // type without casting.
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
        // A qualified function carries its full Path and an unqualified one only its Number. Both
        // forms then write contents and children in the same order, each under its own form's
        // tags.
        if (this.IsQualified)
        {
            output.WriteEnterContainer(
                outerTag,
                Tags.Type.QualifiedFunction);
            output.Write(Tags.QualifiedFunction.Path, this.Path);
            this.EncodeContents(output, Tags.QualifiedFunction.Contents);
            this.EncodeChildren(output, Tags.QualifiedFunction.Children);
            // This pairs with the WriteEnterContainer above. Each branch enters and leaves exactly
            // one container.
            output.WriteLeaveContainer();
        }
        else
        {
            output.WriteEnterContainer(outerTag, Tags.Type.Function);
            output.Write(Tags.Function.Number, this.Number);
            // An unqualified function is identified only by this Number, which is relative to
            // whatever container encloses it.
            this.EncodeContents(output, Tags.Function.Contents);
            this.EncodeChildren(output, Tags.Function.Children);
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
      // HasContent tests exactly the four properties written below. A property added here but not
      // to HasContent is dropped whenever it is the only one set, because the whole contents set
      // is then skipped.
      if (!this.HasContent)
      {
          return;
      }

      // The contents go in a BER SET, so each field is identified by its context tag rather than
      // its position.
      output.WriteEnterContainer(outerTag, UniversalType.Set);
      output.Write(Tags.FunctionContents.Identifier, this.Identifier);
      output.Write(Tags.FunctionContents.Description, this.Description);
      output.Write(
          Tags.FunctionContents.Arguments,
          this.Arguments);
      output.Write(
          Tags.FunctionContents.Result,
          this.Result);
      output.WriteLeaveContainer();
    }
    #endregion
  }
}
