/*
 * Represents one Ember+ parameter in the element tree, keeping its access, value, range, format,
 * formula, enumeration and stream settings as change-notifying properties. The constructor and
 * Update copy only the fields that the incoming Glow parameter carries, so a partial message
 * leaves earlier values in place. Each copied field is also mirrored into PropertyHolder under a
 * string key. Derived properties such as DisplayValue, IsWriteable and HasStream are computed from
 * those fields, and IsDependentOn ties their notifications to the fields they read. Clone and
 * AssignPropertiesTo go through Initialize, which fills only the fields a target parameter has not
 * set yet; Template uses both when it applies its content to an element.
 */
namespace EmberPlusView.Model
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using Ember.Dtd.Glow;
  using EmberPlusView.Extensions;
  using EmberPlusView.Model.Extensions;
  using EmberPlusView.Remote;
  using EmberPlusView.ValueConverters;
  using Lanrotor.Common.Aop.ComponentModel;
  using Lanrotor.Common.Types;

  [NotifyPropertyChanged]
  internal sealed class Parameter : ElementBase
  {
    /// <summary>
    /// The number and path come straight from the Glow parameter, and Update fills in everything
    /// else the message carries.
    /// </summary>
    public Parameter(Endpoint endpoint, ElementBase parent, Ember.Dtd.Glow.Parameter parameter)
      : base(endpoint, parent, parameter.Number, parameter.Path)
    {
      // A parameter created under a template-marked parent is marked as template content too. This
      // must happen before Update, since nothing later in the constructor sets it.
      this.IsTemplate = parent.IsTemplate;
      this.Update(parameter);
    }

    /// <summary>
    /// This is set only as a side effect of reading DisplayValue, so it lags behind Value until
    /// DisplayValue has been read again.
    /// </summary>
    public bool IsMultiLineValue
    {
      get { return this.isMultiLineValue; }
      private set
      {
        if (this.isMultiLineValue != value)
        {
          this.isMultiLineValue = value;
          this.OnPropertyChanged(nameof(this.IsMultiLineValue));
        }
      }
    }

    /// <summary>
    /// Unlike the other properties here, its private setter raises no OnPropertyChanged, and the
    /// property carries NotifyOff.
    /// </summary>
    [NotifyOff]
    public int[] TemplateReference { get; private set; }

    /// <summary>
    /// Null means no access value has been received yet.
    /// </summary>
    public Access? Access
    {
      get { return this.access; }
      private set
      {
        if (!Object.Equals(this.access, value))
        {
          this.access = value;
          this.OnPropertyChanged(nameof(this.Access));
        }
      }
    }

    /// <summary>
    /// This becomes true as soon as any StreamIdentifier has been received. Update never sets
    /// StreamIdentifier back to null.
    /// </summary>
    [IsDependentOn(nameof(StreamIdentifier))]
    public bool HasStream
    {
      get { return this.StreamIdentifier != null; }
    }

    /// <summary>
    /// Only Write and ReadWrite count as writeable. Any other access value, or a null one, gives
    /// false.
    /// </summary>
    [IsDependentOn(nameof(Access))]
    public bool IsWriteable
    {
      get
      {
        var access = this.Access;
        return access != null && (access == Ember.Dtd.Glow.Access.ReadWrite || access == Ember.Dtd.Glow.Access.Write);
      }
    }

    /// <summary>
    /// Unlike most properties here, the setter is public. Values are compared with Object.Equals,
    /// so assigning an equal Variant raises no notification.
    /// </summary>
    public Variant Value
    {
      get { return this.value; }
      set
      {
        if (!Object.Equals(this.value, value))
        {
          this.value = value;
          this.OnPropertyChanged(nameof(this.Value));
        }
      }
    }

    /// <summary>
    /// Every input passed to the converter below must be listed in IsDependentOn, or the displayed
    /// text will not refresh when that input changes.
    /// </summary>
    [IsDependentOn(nameof(Enumeration))]
    [IsDependentOn(nameof(Format))]
    [IsDependentOn(nameof(StreamDescriptor))]
    [IsDependentOn(nameof(Factor))]
    [IsDependentOn(nameof(Value))]
    [IsDependentOn(nameof(RxFormula))]
    public String DisplayValue
    {
      get
      {
        var displayValue = VariantToStringConverter.Convert(this.Value, this.Format, this.Enumeration, this.Factor, this.StreamDescriptor, this.RxFormula, null);
        // The lifted comparison gives false when displayValue is null. For "12\n34", IndexOf
        // returns 2, which is greater than -1, so the value is multi-line.
        this.IsMultiLineValue = displayValue?.IndexOf("\n") > -1;
        return displayValue;
      }
    }
    /// <summary>
    /// Neither Update nor Initialize touches this flag. Only the public setter changes it.
    /// </summary>
    public bool IsSubscribed
    {
      get { return this.isSubscribed; }
      set
      {
        if (this.isSubscribed != value)
        {
          this.isSubscribed = value;
          this.OnPropertyChanged(nameof(this.IsSubscribed));
        }
      }
    }

    /// <summary>
    /// This is true only for integer or real Variant types. A null Value gives false.
    /// </summary>
    [IsDependentOn(nameof(Value))]
    public Boolean HasNumericType
    {
      get 
      {
        var value = this.Value;
        if (value != null)
        {
          var valueType = value.Type;
          return valueType.IsInteger() || valueType.IsReal();
        }
        else
        {
          return false;
        }
      }
    }

    /// <summary>
    /// Update always stores a new array here, so Object.Equals compares references and every
    /// enumeration update raises a notification, even when the entries are the same.
    /// </summary>
    public IEnumerable<KeyValuePair<string, long?>> Enumeration
    {
      get { return this.enumeration; }
      private set
      {
        if (!Object.Equals(this.enumeration, value))
        {
          this.enumeration = value;
          this.OnPropertyChanged(nameof(this.Enumeration));
        }
      }
    }

    /// <summary>
    /// The enumeration entries as properties with their integer values, for the enumeration list.
    /// </summary>
    [IsDependentOn(nameof(Enumeration))]
    public IEnumerable<ElementProperty> EnumerationItems => this.PropertyHolder.Get(nameof(this.Enumeration))?.SubItems;

    /// <summary>
    /// These bounds come from the Glow Minimum and Maximum through the Value() extension and are
    /// never cleared once they are set.
    /// </summary>
    public Variant Minimum
    {
      get { return this.minimum; }
      private set
      {
        if (!Object.Equals(this.minimum, value))
        {
          this.minimum = value;
          this.OnPropertyChanged(nameof(this.Minimum));
        }
      }
    }

    public Variant Maximum
    {
      get { return this.maximum; }
      private set
      {
        if (!Object.Equals(this.maximum, value))
        {
          this.maximum = value;
          this.OnPropertyChanged(nameof(this.Maximum));
        }
      }
    }

    /// <summary>
    /// Format, Factor and RxFormula are all fed to the converter in DisplayValue, so a change to
    /// any of them changes the displayed text.
    /// </summary>
    public String Format
    {
      get { return this.format; }
      private set
      {
        if (!Object.Equals(this.format, value))
        {
          this.format = value;
          this.OnPropertyChanged(nameof(this.Format));
        }
      }
    }

    public long? Factor
    {
      get { return this.factor; }
      private set
      {
        if (!Object.Equals(this.factor, value))
        {
          this.factor = value;
          this.OnPropertyChanged(nameof(this.Factor));
        }
      }
    }

    /// <summary>
    /// This holds the provider-to-consumer formula. TxFormula below holds the consumer-to-provider
    /// formula; both come from one Glow formula.
    /// </summary>
    public String RxFormula
    {
      get { return this.rxFormula; }
      private set
      {
        if (!Object.Equals(this.rxFormula, value))
        {
          this.rxFormula = value;
          this.OnPropertyChanged(nameof(this.RxFormula));
        }
      }
    }

    public String TxFormula
    {
      get { return this.txFormula; }
      private set
      {
        if (!Object.Equals(this.txFormula, value))
        {
          this.txFormula = value;
          this.OnPropertyChanged(nameof(this.TxFormula));
        }
      }
    }

    /// <summary>
    /// The Glow StreamDescription object is stored as-is. Only its Format and Offset are mirrored
    /// into PropertyHolder.
    /// </summary>
    public StreamDescription StreamDescriptor
    {
      get { return this.streamDescriptor; }
      private set
      {
        if (!Object.Equals(this.streamDescriptor, value))
        {
          this.streamDescriptor = value;
          this.OnPropertyChanged(nameof(this.StreamDescriptor));
        }
      }
    }

    public long? StreamIdentifier
    {
      get { return this.streamIdentifier; }
      private set
      {
        if (!Object.Equals(this.streamIdentifier, value))
        {
          this.streamIdentifier = value;
          this.OnPropertyChanged(nameof(this.StreamIdentifier));
        }
      }
    }

    public string SchemaIdentifiers
    {
      get { return this.schemaIdentifiers; }
      private set
      {
        if (!Object.Equals(this.schemaIdentifiers, value))
        {
          this.schemaIdentifiers = value;
          this.OnPropertyChanged(nameof(this.SchemaIdentifiers));
        }
      }
    }

    /// <summary>
    /// Each block runs only when the Glow field is non-null. A message carrying just a value
    /// therefore updates Value and Type and leaves every other field unchanged. Fields absent from
    /// the message are never cleared.
    /// </summary>
    public void Update(Ember.Dtd.Glow.Parameter parameter)
    {
      if (parameter.Identifier != null)
      {
        this.Identifier = parameter.Identifier;
        this.PropertyHolder.AddOrUpdate(nameof(this.Identifier), this.Identifier);
      }

      if (parameter.Description != null)
      {
        this.Description = parameter.Description;
        this.PropertyHolder.AddOrUpdate(nameof(this.Description), this.Description);
      }

      // IsOnline is nullable here, so PropertyHolder receives its unwrapped bool.
      if (parameter.IsOnline != null)
      {
        this.IsOnline = parameter.IsOnline;
        this.PropertyHolder.AddOrUpdate(nameof(this.IsOnline), this.IsOnline.Value);
      }

      // PropertyHolder receives the derived IsWriteable boolean, not the raw access value. Access
      // has to be assigned first so that IsWriteable reads the new value.
      if (parameter.Access != null)
      {
        this.Access = parameter.Access;
        this.PropertyHolder.AddOrUpdate(nameof(this.IsWriteable), this.IsWriteable);
      }

      if (parameter.Format != null)
      {
        this.Format = parameter.Format;
        this.PropertyHolder.AddOrUpdate(nameof(this.Format), this.Format);
      }

      if (parameter.Factor != null)
      {
        this.Factor = parameter.Factor;
        this.PropertyHolder.AddOrUpdate(nameof(this.Factor), this.Factor.Value);
      }

      // The formula is a nullable value, and both directions are set together from it, so one
      // formula message replaces both RxFormula and TxFormula.
      if (parameter.Formula != null)
      {
        var formula = parameter.Formula.Value;
        this.RxFormula = formula.ProviderToConsumer;
        this.PropertyHolder.AddOrUpdate(nameof(this.RxFormula), this.RxFormula);

        this.TxFormula = formula.ConsumerToProvider;
        this.PropertyHolder.AddOrUpdate(nameof(this.TxFormula), this.TxFormula);
      }

      if (parameter.Minimum != null)
      {
        this.Minimum = parameter.Minimum.Value();
        this.PropertyHolder.AddOrUpdate(nameof(this.Minimum), this.Minimum);
      }

      if (parameter.Maximum != null)
      {
        this.Maximum = parameter.Maximum.Value();
        this.PropertyHolder.AddOrUpdate(nameof(this.Maximum), this.Maximum);
      }

      // Each Glow (First, Second) entry becomes a name/value pair. ToArray materialises the list
      // so that it no longer depends on the Glow object.
      if (parameter.Enumeration != null)
      {
        this.Enumeration = parameter.Enumeration.Select(entry => new KeyValuePair<string, long?>(entry.First, entry.Second)).ToArray();
        this.PropertyHolder.AddOrUpdate(nameof(this.Enumeration), this.Enumeration);
      }   
    
      if (parameter.StreamDescriptor != null)
      {
        this.StreamDescriptor = parameter.StreamDescriptor;

          // Only the parts of the descriptor that are present are mirrored. The format goes under
          // the key "StreamFormat", and the offset goes under "Offset", because nameof takes only
          // the last member name.
          if (this.StreamDescriptor.Format != null)
              this.PropertyHolder.AddOrUpdate("StreamFormat", this.StreamDescriptor.Format.ToString());

          if (this.StreamDescriptor.Offset != null)
              this.PropertyHolder.AddOrUpdate(nameof(this.StreamDescriptor.Offset), this.StreamDescriptor.Offset.Value);
      }

      if (parameter.StreamIdentifier != null)
      {
        this.StreamIdentifier = parameter.StreamIdentifier;
        this.PropertyHolder.AddOrUpdate(nameof(this.StreamIdentifier), this.StreamIdentifier.Value);
      }

      if (parameter.SchemaIdentifiers != null)
      {
        this.SchemaIdentifiers = parameter.SchemaIdentifiers;
        this.PropertyHolder.AddOrUpdate(nameof(this.SchemaIdentifiers), this.SchemaIdentifiers);
      }

      // Besides the value itself, its Variant type name is stored under the "Type" key.
      if (parameter.Value != null)
      {
        this.Value = parameter.Value.Value();
        this.PropertyHolder.AddOrUpdate(nameof(this.Value), this.Value);
        this.PropertyHolder.AddOrUpdate("Type", this.Value.Type.ToString());
      }

      if (parameter.TemplateReference != null)
      {
        this.TemplateReference = parameter.TemplateReference;
        // The path is stored as dotted text, so [1, 3, 2] becomes "1.3.2".
        this.PropertyHolder.AddOrUpdate(nameof(this.TemplateReference), String.Join(".", this.TemplateReference));
      }
    }

    /// <summary>
    /// This builds an empty parameter under the new parent with the same number, then lets
    /// Initialize copy over every field that is set on this one.
    /// </summary>
    public override ElementBase Clone(ElementBase parent)
    {
      return this.Initialize(new Parameter(parent.Endpoint, parent, this.Number));
    }

    /// <summary>
    /// Elements that are not Parameters are ignored without an error, so only a parameter receives
    /// a template parameter's values.
    /// </summary>
    public override void AssignPropertiesTo(ElementBase element)
    {
      var parameter = element as Parameter;
      if (parameter != null)
      {
        this.Initialize(parameter);
      }
    }

    public override TResult Accept<TState, TResult>(IElementVisitor<TState, TResult> visitor, TState state)
    {
      return visitor.Visit(this, state);
    }

    /// <summary>
    /// The path is taken from the new parent's path, extended with number through Append, rather
    /// than from a Glow message.
    /// </summary>
    private Parameter(Endpoint endpoint, ElementBase newParent, int number)
      : base(endpoint, newParent, number, newParent.Path.Append(number))
    {
    }

    /// <summary>
    /// A field is copied only when this parameter has it and the target does not. Values the target
    /// already holds win over this one's. The target is returned so that Clone can pass it straight
    /// back.
    /// </summary>
    private Parameter Initialize(Parameter parameter)
    {
      if (this.Identifier != null && parameter.Identifier == null)
      {
        parameter.Identifier = this.Identifier;
        parameter.PropertyHolder.AddOrUpdate(nameof(this.Identifier), this.Identifier);
      }

      if (this.Description != null && parameter.Description == null)
      {
        parameter.Description = this.Description;
        parameter.PropertyHolder.AddOrUpdate(nameof(this.Description), this.Description);
      }

      if (this.IsOnline != null && parameter.IsOnline == null)
      {
        parameter.IsOnline = this.IsOnline;
        parameter.PropertyHolder.AddOrUpdate(nameof(this.IsOnline), this.IsOnline.Value);
      }

      if (this.Access != null && parameter.Access == null)
      {
        parameter.Access = this.Access;
        parameter.PropertyHolder.AddOrUpdate(nameof(this.IsWriteable), this.IsWriteable);
      }

      if (this.Format != null && parameter.Format == null)
      {
        parameter.Format = this.Format;
        parameter.PropertyHolder.AddOrUpdate(nameof(this.Format), this.Format);
      }

      if (this.Factor != null && parameter.Factor == null)
      {
        parameter.Factor = this.Factor;
        parameter.PropertyHolder.AddOrUpdate(nameof(this.Factor), this.Factor.Value);
      }

      // This pair is gated on RxFormula alone, so TxFormula is assigned along with it whatever its
      // value.
      if (this.RxFormula != null && parameter.RxFormula == null)
      {
        parameter.RxFormula = this.RxFormula;
        parameter.PropertyHolder.AddOrUpdate(nameof(this.RxFormula), this.RxFormula);

        parameter.TxFormula = this.TxFormula;
        parameter.PropertyHolder.AddOrUpdate(nameof(this.TxFormula), this.TxFormula);
      }

      if (this.Minimum != null && parameter.Minimum == null)
      {
        parameter.Minimum = this.Minimum;
        parameter.PropertyHolder.AddOrUpdate(nameof(this.Minimum), this.Minimum);
      }

      if (this.Maximum != null && parameter.Maximum == null)
      {
        parameter.Maximum = this.Maximum;
        parameter.PropertyHolder.AddOrUpdate(nameof(this.Maximum), this.Maximum);
      }

      // The enumeration, stream descriptor and template reference are shared by reference with the
      // target, not copied.
      if (this.Enumeration != null && parameter.Enumeration == null)
      {
        parameter.Enumeration = this.Enumeration;
        parameter.PropertyHolder.AddOrUpdate(nameof(this.Enumeration), this.Enumeration);
      }

      if (this.StreamDescriptor != null && parameter.StreamDescriptor == null)
      {
        parameter.StreamDescriptor = this.StreamDescriptor;
          
        if (this.StreamDescriptor.Format != null)
            parameter.PropertyHolder.AddOrUpdate("StreamFormat", this.StreamDescriptor.Format.ToString());

        if (this.StreamDescriptor.Offset != null)
            parameter.PropertyHolder.AddOrUpdate(nameof(this.StreamDescriptor.Offset), this.StreamDescriptor.Offset.Value); 
      }

      if (this.StreamIdentifier != null && parameter.StreamIdentifier == null)
      {
        parameter.StreamIdentifier = this.StreamIdentifier;
        parameter.PropertyHolder.AddOrUpdate(nameof(this.StreamIdentifier), this.StreamIdentifier.Value);
      }

      if (this.TemplateReference != null && parameter.TemplateReference == null)
      {
        parameter.TemplateReference = this.TemplateReference;
        parameter.PropertyHolder.AddOrUpdate(nameof(this.TemplateReference), String.Join(".", this.TemplateReference));
      }

      if (this.SchemaIdentifiers != null && parameter.SchemaIdentifiers == null)
      {
        parameter.SchemaIdentifiers = this.SchemaIdentifiers;
        parameter.PropertyHolder.AddOrUpdate(nameof(this.SchemaIdentifiers), this.SchemaIdentifiers);
      }

      // Value is handled last and also writes the "Type" key, the same way Update does.
      if (this.Value != null && parameter.Value == null)
      {
        parameter.Value = this.Value;
        parameter.PropertyHolder.AddOrUpdate(nameof(this.Value), this.Value);
        parameter.PropertyHolder.AddOrUpdate("Type", this.Value.Type.ToString());
      }

      return parameter;
    }

    /// <summary>
    /// These are backing fields for the notifying properties. DebuggerBrowsable Never hides them
    /// from debugger variable windows.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isMultiLineValue;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Access? access;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Variant value;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isSubscribed;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private IEnumerable<KeyValuePair<string, long?>> enumeration;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Variant minimum;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Variant maximum;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private String format;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long? factor;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private String rxFormula;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private String txFormula;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private StreamDescription streamDescriptor;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long? streamIdentifier;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string schemaIdentifiers;
  }
}
