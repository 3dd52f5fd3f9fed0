namespace Ember.Dtd.Glow
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using Ember.Ber;
  using Ember.Ber.Extensions;
  using Ember.Dtd.Glow.Extensions;

  /// <summary>
  /// A GLOW Node element.
  /// </summary>
  public sealed class Node : ElementWithChildren
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Node"/> class.
    /// </summary>
    /// <param name="number">The node number.</param>
    /// <param name="children">A delegate that creates child elements.</param>
    public Node(
      int number,
      Func<Node, IEnumerable<Element>> children)
      : base(null, number)
    {
      // The delegate is required, unlike the optional command of the other constructors. A null
      // delegate is rejected here, naming the argument, before any child is attached.
      if (children == null)
      {
        throw new ArgumentNullException("children");
      }

      // ReparentAll receives this node together with the delegate, whose parameter is a Node, so
      // the children can be created against the node under construction.
      ReparentAll(this, children);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Node"/> class.
    /// </summary>
    /// <param name="number">The node number.</param>
    /// <param name="command">An optional command to include.</param>
    public Node(int number, Command command = null)
      : base(null, number)
    {
      // A null command skips Reparent, so the node starts without a command.
      if (command != null)
      {
        command.Reparent(this);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Node"/> class. For
    /// internal use only.
    /// </summary>
    /// <param name="parent">The parent element.</param>
    /// <param name="number">The element number.</param>
    /// <param name="children">A delegate that creates child elements.</param>
    public Node(
      Node parent,
      int number,
      Func<Node, IEnumerable<Element>> children)
      : base(parent, number)
    {
      // As in the numbered constructor, a null delegate throws before ReparentAll is reached.
      if (children == null)
      {
        throw new ArgumentNullException("children");
      }

      ReparentAll(this, children);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Node"/> class. For
    /// internal use only.
    /// </summary>
    /// <param name="parent">The parent element.</param>
    /// <param name="number">The element number.</param>
    /// <param name="command">An optional command to include.</param>
    public Node(Node parent, int number, Command command = null)
      : base(parent, number)
    {
      // As above, a null command means no Reparent call.
      if (command != null)
      {
        command.Reparent(this);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Node"/> class. For
    /// internal use only.
    /// </summary>
    /// <param name="path">The element path.</param>
    /// <param name="children">A delegate that creates child elements.</param>
    public Node(
      int[] path,
      Func<Node, IEnumerable<Element>> children)
      : base(path)
    {
      // The same null check applies when the node is built from a path.
      if (children == null)
      {
        throw new ArgumentNullException("children");
      }

      ReparentAll(this, children);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Node"/> class. For
    /// internal use only.
    /// </summary>
    /// <param name="path">The element path.</param>
    /// <param name="command">An optional command to include.</param>
    public Node(int[] path, Command command = null)
      : base(path)
    {
      // As above, a null command means no Reparent call.
      if (command != null)
      {
        command.Reparent(this);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Node"/> class. For
    /// use only by the decoder.
    /// </summary>
    /// <param name="parent">The parent element.</param>
    /// <param name="isQualified">Whether element is qualified or not.</param>
    internal Node(
      ElementWithChildren parent,
      bool isQualified)
      : base(parent, isQualified)
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the node identifier.
    /// </summary>
    public string Identifier { get; set; }

    /// <summary>
    /// Gets or sets the node description.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets whether this is a root node.
    /// </summary>
    public bool? IsRoot { get; set; }

    /// <summary>
    /// Gets or sets whether this node is online.
    /// </summary>
    public bool? IsOnline { get; set; }

    /// <summary>
    /// Gets or sets the node schema identifiers.
    /// </summary>
    public string SchemaIdentifiers { get; set; }

    /// <summary>
    /// Gets or sets the node template reference.
    /// </summary>
    public int[] TemplateReference { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance has content.
    /// </summary>
    public bool HasContent
    {
            get
            {
                // HasContent lists exactly the six properties written in EncodeContents. Keep them
                // matched, or a property set alone is dropped with the skipped contents set.
                // IsRoot and IsOnline are nullable, so an explicit false still counts as content.
                return this.Identifier != null ||
                    this.Description != null ||
                    this.IsRoot != null ||
                    this.IsOnline != null ||
                    this.TemplateReference != null ||
                    this.SchemaIdentifiers != null;
            }
        }
    #endregion

    #region Methods

    /// <summary>
    /// Returns a string that represents the current <see cref="Node"/>.
    /// </summary>
    /// <returns>
    /// A string that represents the current <see cref="Node"/>.
    /// </returns>
    public override string ToString()
    {
        return string.Format(
            "Node (Number = {0}, IsQualified = {1})",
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
      // Passing this selects the Visit overload for Node, giving the visitor the concrete type.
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
        // A qualified node writes its full Path and an unqualified node only its Number. Contents
        // then children follow in the same order in both branches, each under its own form's tags.
        if (this.IsQualified)
        {
            output.WriteEnterContainer(outerTag, Tags.Type.QualifiedNode);
            output.Write(Tags.QualifiedNode.Path, this.Path);
            this.EncodeContents(output, Tags.QualifiedNode.Contents);
            this.EncodeChildren(output, Tags.QualifiedNode.Children);
            output.WriteLeaveContainer();
        }
        else
        {
            output.WriteEnterContainer(outerTag, Tags.Type.Node);
            output.Write(Tags.Node.Number, this.Number);
            this.EncodeContents(output, Tags.Node.Contents);
            this.EncodeChildren(output, Tags.Node.Children);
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
        // A node without content still encodes its path or number and its children. Only the
        // contents set is left out.
        if (!this.HasContent)
        {
            return;
        }

        // The contents go in a BER SET, so each field is identified by its context tag rather than
        // its position.
        output.WriteEnterContainer(outerTag, UniversalType.Set);
        output.Write(Tags.NodeContents.Identifier, this.Identifier);
        output.Write(Tags.NodeContents.Description, this.Description);
        output.Write(Tags.NodeContents.IsRoot, this.IsRoot);
        output.Write(Tags.NodeContents.IsOnline, this.IsOnline);
        output.Write(
            Tags.NodeContents.SchemaIdentifiers,
            this.SchemaIdentifiers);
        output.Write(
            Tags.NodeContents.TemplateReference,
            this.TemplateReference);
        output.WriteLeaveContainer();
    }

    #endregion
  }
}
