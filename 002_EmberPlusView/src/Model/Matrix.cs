/*
 * Keeps a client-side model of a remote matrix. Update merges each received glow matrix into the
 * properties, the PropertyHolder, and the target and source signal arrays, then raises Refresh.
 * Signals are handled in one of two ways. In linear mode the arrays are pre-filled and a number
 * equals its array index. Otherwise signals are appended in the order they arrive and are found
 * through per-number dictionaries. Once labels arrive, the matrix registers itself with the
 * dispatcher for the first label's base path, so that NotifyParameter can turn string parameters
 * into signal labels. Clone and AssignPropertiesTo copy state into another Matrix through
 * Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using Ember.Dtd.Glow;

using Lanrotor.Common.Aop.ComponentModel;
using Lanrotor.Common.Extensions;

using EmberPlusView.Extensions;
using EmberPlusView.Model.Extensions;
using EmberPlusView.Remote;

namespace EmberPlusView.Model
{
    using MatrixType = Ember.Dtd.Glow.MatrixType;
    using MatrixAddressingMode = Ember.Dtd.Glow.MatrixAddressingMode;

    /// <summary>
    /// Represents the model of an Ember+ <see cref="Matrix"/>.
    /// </summary>
    [NotifyPropertyChanged]
    internal sealed class Matrix : ElementBase, IParameterUpdateSink
    {
        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MatrixType _type;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MatrixAddressingMode _addressingMode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _targetCount;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _sourceCount;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int[] _parametersBasePath;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _hasInlineParameters;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _schemaIdentifiers;

        /// <summary>
        /// Holds one slot per target. In linear mode CreateSignals fills every slot up front. In
        /// non-linear mode slots fill from index 0 upward as ReadSignal meets new numbers, so
        /// trailing slots can stay null.
        /// </summary>
        private Signal[] _targets;

        private Signal[] _sources;

        private Label[] _labels;

        /// <summary>
        /// Maps a target number to its signal and is only filled in non-linear mode. Its Count
        /// doubles as the index of the next free slot in _targets.
        /// </summary>
        private readonly Dictionary<long, Signal> _targetIndex = new Dictionary<long, Signal>();

        /// <summary>
        /// Source counterpart of _targetIndex, used the same way against _sources.
        /// </summary>
        private readonly Dictionary<long, Signal> _sourceIndex = new Dictionary<long, Signal>();

        #endregion

        /// <summary>
        /// Initializes a new instance of <see cref="Matrix"/> with the supplied <see cref="Endpoint"/>,
        /// <see cref="IParameterUpdateDispatcher"/>, parent <see cref="ElementBase"/> and <see cref="Ember.Dtd.Glow.Matrix"/>.
        /// </summary>
        public Matrix(Endpoint endpoint, IParameterUpdateDispatcher parameterUpdateDispatcher, ElementBase parent, Ember.Dtd.Glow.Matrix matrix)
            : base(endpoint, parent, matrix.Number, matrix.Path)
        {
            // The dispatcher must be stored before Update runs, because Update registers this
            // matrix with it as a sink when the message carries labels.
            UpdateDispatcher = parameterUpdateDispatcher;
            // Template state comes from the parent and is set before the first Update.
            IsTemplate = parent.IsTemplate;
            Update(matrix);
        }

        /// <summary>
        /// Occurs when matrix is refreshed.
        /// </summary>
        public event EventHandler Refresh;

        /// <summary>
        /// Gets the <see cref="IParameterUpdateDispatcher"/>.
        /// </summary>
        [NotifyOff]
        public IParameterUpdateDispatcher UpdateDispatcher
        {
            get;
        }

        /// <summary>
        /// Gets the template reference.
        /// </summary>
        [NotifyOff]
        public int[] TemplateReference
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the list of targets.
        /// </summary>
        public IEnumerable<Signal> Targets => _targets;

        /// <summary>
        /// Gets the list of sources.
        /// </summary>
        public IEnumerable<Signal> Sources => _sources;

        /// <summary>
        /// Gets the list of labels.
        /// </summary>
        public IEnumerable<Label> Labels => _labels;

        /// <summary>
        /// Gets the type.
        /// </summary>
        public MatrixType Type
        {
            get { return _type; }
            private set
            {
                // Each setter raises PropertyChanged only when the value really changes, so
                // repeated updates with the same data stay silent.
                if (!Object.Equals(_type, value))
                {
                    _type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        /// <summary>
        /// Gets the addressing mode.
        /// </summary>
        public MatrixAddressingMode AddressingMode
        {
            get { return _addressingMode; }
            private set
            {
                if (!Object.Equals(_addressingMode, value))
                {
                    _addressingMode = value;
                    OnPropertyChanged("AddressingMode");
                }
            }
        }

        /// <summary>
        /// Gets the target count.
        /// </summary>
        public int TargetCount
        {
            get { return _targetCount; }
            private set
            {
                if (_targetCount != value)
                {
                    _targetCount = value;
                    OnPropertyChanged("TargetCount");
                }
            }
        }

        /// <summary>
        /// Gets the source count.
        /// </summary>
        public int SourceCount
        {
            get { return _sourceCount; }
            private set
            {
                if (_sourceCount != value)
                {
                    _sourceCount = value;
                    OnPropertyChanged("SourceCount");
                }
            }
        }

        /// <summary>
        /// Gets the parameters path.
        /// </summary>
        public int[] ParametersBasePath
        {
            get { return _parametersBasePath; }
            private set
            {
                // Object.Equals on arrays compares references, so a new array with the same
                // elements still counts as a change and raises the notification.
                if (!Object.Equals(_parametersBasePath, value))
                {
                    _parametersBasePath = value;
                    OnPropertyChanged("ParametersBasePath");
                }
            }
        }

        /// <summary>
        /// Gets whether this matrix is with inline parameters.
        /// </summary>
        public bool HasInlineParameters
        {
            get { return _hasInlineParameters; }
            private set
            {
                if (_hasInlineParameters != value)
                {
                    _hasInlineParameters = value;
                    OnPropertyChanged("HasInlineParameters");
                }
            }
        }

        /// <summary>
        /// Gets the schema identifiers.
        /// </summary>
        public string SchemaIdentifiers
        {
            get { return _schemaIdentifiers; }
            private set
            {
                if (!Object.Equals(_schemaIdentifiers, value))
                {
                    _schemaIdentifiers = value;
                    OnPropertyChanged("SchemaIdentifiers");
                }
            }
        }

        /// <summary>
        /// Updates this <see cref="Matrix"/> with a new <paramref name="matrix"/>.
        /// </summary>
        public void Update(Ember.Dtd.Glow.Matrix matrix)
        {
            // Each field is applied only when present in the message, so a partial update leaves
            // earlier values untouched. The PropertyHolder receives the same value, with int paths
            // joined by dots, so {1,2,3} is stored as "1.2.3".
            if (matrix.Identifier != null)
            {
                Identifier = matrix.Identifier;
                PropertyHolder.AddOrUpdate("Identifier", Identifier);
            }
            if (matrix.Description != null)
            {
                Description = matrix.Description;
                PropertyHolder.AddOrUpdate("Description", Description);
            }
            if (matrix.TemplateReference != null)
            {
                TemplateReference = matrix.TemplateReference;
                PropertyHolder.AddOrUpdate("TemplateReference", string.Join(".", TemplateReference));
            }
            if (matrix.SchemaIdentifiers != null)
            {
                SchemaIdentifiers = matrix.SchemaIdentifiers;
                PropertyHolder.AddOrUpdate("SchemaIdentifiers", SchemaIdentifiers);
            }
            if (matrix.Type.HasValue)
            {
                Type = matrix.Type.Value;
                PropertyHolder.AddOrUpdate("Type", Type.ToString());
            }
            if (matrix.AddressingMode.HasValue)
            {
                AddressingMode = matrix.AddressingMode.Value;
                PropertyHolder.AddOrUpdate("AddressingMode", AddressingMode.ToString());
            }
            if (matrix.ParametersLocation.HasValue)
            {
                var parametersLocation = matrix.ParametersLocation.Value;
                // A base path means the parameters live at that path. The inline form derives the
                // path from this matrix's own Path and the inline value, and records
                // HasInlineParameters as true.
                if (parametersLocation.Kind == ParametersLocationKind.BasePath)
                {
                    ParametersBasePath = parametersLocation.BasePath;
                    HasInlineParameters = false;
                }
                else
                {
                    ParametersBasePath = Path.Append(parametersLocation.Inline.Value);
                    HasInlineParameters = true;
                }
                PropertyHolder.AddOrUpdate("ParametersBasePath", string.Join(".", ParametersBasePath));
                PropertyHolder.AddOrUpdate("HasInlineParameters", HasInlineParameters);
            }
            // Counts outside 0..int.MaxValue are ignored, so the cast cannot overflow. The array
            // is rebuilt only when the count changes, which replaces the old Signal objects.
            // CreateSignals reads AddressingMode, which this method has already applied above.
            if (matrix.TargetCount.HasValue && matrix.TargetCount.Value >= 0 && matrix.TargetCount.Value <= int.MaxValue)
            {
                var count = (int)matrix.TargetCount.Value;
                if (TargetCount != count)
                {
                    _targets = CreateSignals(count);
                    OnPropertyChanged("Targets");
                }
                // The count is updated after the array, so the Targets notification fires before
                // the TargetCount notification.
                TargetCount = count;
                PropertyHolder.AddOrUpdate("TargetCount", (long)TargetCount);
            }
            if (matrix.SourceCount.HasValue && matrix.SourceCount.Value >= 0 && matrix.SourceCount.Value <= int.MaxValue)
            {
                var count = (int)matrix.SourceCount.Value;
                if (SourceCount != count)
                {
                    _sources = CreateSignals(count);
                    OnPropertyChanged("Sources");
                }
                SourceCount = count;
                PropertyHolder.AddOrUpdate("SourceCount", (long)SourceCount);
            }
            var targets = matrix.Targets;
            if (targets != null)
            {
                // In linear mode every target is first marked absent, then ReadSignal marks each
                // listed number present again. Targets missing from this message therefore end up
                // not present.
                if (AddressingMode == MatrixAddressingMode.Linear)
                {
                    foreach (var signal in _targets)
                    {
                        signal.IsPresent = false;
                    }
                }
                foreach (var target in targets)
                {
                    if (target.Number.HasValue)
                    {
                        ReadSignal((int)target.Number.Value, _targets, _targetIndex);
                    }
                }
            }
            var sources = matrix.Sources;
            if (sources != null)
            {
                // Same presence reset for sources: only numbers listed in this message stay
                // present.
                if (AddressingMode == MatrixAddressingMode.Linear)
                {
                    foreach (var signal in _sources)
                    {
                        signal.IsPresent = false;
                    }
                }
                foreach (var source in sources)
                {
                    if (source.Number.HasValue)
                    {
                        ReadSignal((int)source.Number.Value, _sources, _sourceIndex);
                    }
                }
            }
            var connections = matrix.Connections;
            if (connections != null)
            {
                foreach (var connection in connections)
                {
                    // Connections resolve their target through ReadSignal. In non-linear mode an
                    // unseen target number therefore also claims a free slot. Targets that cannot
                    // be resolved are skipped.
                    var target = ReadSignal(connection.Target.Value, _targets, _targetIndex);
                    if (target != null)
                    {
                        target.Connect(connection.Sources, true);
                    }
                }
            }
            var labels = matrix.Labels;
            if (labels != null)
            {
                // Labels are replaced as a whole array. Only the first label's base path is
                // registered with the dispatcher, so NotifyParameter only serves that label set.
                _labels = labels.Select(label => new Label(label.BasePath, label.Description)).ToArray();
                if (_labels.Length != 0)
                {
                    UpdateDispatcher.RegisterSink(_labels[0].BasePath, this);
                }
                OnPropertyChanged("Labels");
            }
            // Refresh is raised after every update, even when the message changed nothing.
            RaiseRefresh();
        }

        /// <summary>
        /// Gets the <see cref="Signal"/> associated with the given target index or null if none.
        /// </summary>
        public Signal GetTargetByIndex(long index)
        {
            // The index is the array position, which equals the number only in linear mode. The
            // method returns null before a count is known or when the index is out of range, and
            // in non-linear mode it may return a slot not yet filled.
            if (_targets != null)
            {
                if ((index >= 0) && (index < _targets.Length))
                    return _targets[index];
            }
            return null;
        }

        /// <summary>
        /// Gets the <see cref="Signal"/> associated with the given source index or null if none.
        /// </summary>
        public Signal GetSourceByIndex(long index)
        {
            // Same lookup as GetTargetByIndex, applied to the source array.
            if (_sources != null)
            {
                if ((index >= 0) && (index < _sources.Length))
                    return _sources[index];
            }
            return null;
        }

        /// <summary>
        /// Gets the <see cref="Signal"/> associated with the given target number or null if none.
        /// </summary>
        public Signal GetTargetByNumber(long number)
        {
            // Linear mode treats the number as an index. Otherwise the dictionary filled by
            // ReadSignal is consulted, so numbers not yet seen give null.
            if (AddressingMode == MatrixAddressingMode.Linear)
                return GetTargetByIndex(number);
            Signal signal = null;
            if (_targetIndex.TryGetValue(number, out signal))
                return signal;
            return null;
        }

        /// <summary>
        /// Gets the <see cref="Signal"/> associated with the given source number or null if none.
        /// </summary>
        public Signal GetSourceByNumber(long number)
        {
            // Same number lookup as GetTargetByNumber, applied to sources.
            if (AddressingMode == MatrixAddressingMode.Linear)
                return GetSourceByIndex(number);
            Signal signal = null;
            if (_sourceIndex.TryGetValue(number, out signal))
                return signal;
            return null;
        }

        public override void RequestGetDirectory(Endpoint endpoint)
        {
            // No request is made when endpoint is null.
            endpoint?.RequestGetDirectoryForMatrix(Path);
        }

        /// <summary>
        /// Clones an existing <see cref="ElementBase"/> with new context and parent and returns the result.
        /// </summary>
        public override ElementBase Clone(ElementBase parent)
        {
            // The clone gets the new parent's endpoint, a path built from the parent path and
            // Number, and this matrix's dispatcher. Initialize then fills in its state.
            return Initialize(new Matrix(parent.Endpoint, parent, Number, UpdateDispatcher));
        }

        public override void AssignPropertiesTo(ElementBase element)
        {
            // Elements that are not a Matrix are ignored without error.
            var otherMatrix = element as Matrix;
            if (otherMatrix != null)
            {
                Initialize(otherMatrix);
            }
        }

        /// <summary>
        /// Evaluate an <see cref="ElementVisitor"/> against this <see cref="Matrix"/> with the supplied <paramref name="state"/>.
        /// </summary>
        public override TResult Accept<TState, TResult>(IElementVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Matrix"/> suitable for cloning.
        /// </summary>
        private Matrix(Endpoint endpoint, ElementBase newParent, int number, IParameterUpdateDispatcher parameterUpdateDispatcher)
            : base(endpoint, newParent, number, newParent.Path.Append(number))
        {
            // Only the dispatcher is set here. Every other value is left for Initialize to supply.
            UpdateDispatcher = parameterUpdateDispatcher;
        }

        /// <summary>
        /// Initialize a clone of this <see cref="Matrix"/>.
        /// </summary>
        private Matrix Initialize(Matrix matrix)
        {
            // Optional values are copied only where the receiving matrix still has none, so values
            // it already holds win. Type and AddressingMode are always overwritten.
            if (Identifier!=null && matrix.Identifier == null)
            {
                matrix.Identifier = Identifier;
                matrix.PropertyHolder.AddOrUpdate("Identifier", Identifier);
            }
            if (Description != null && matrix.Description == null)
            {
                matrix.Description = Description;
                matrix.PropertyHolder.AddOrUpdate("Description", Description);
            }
            if (TemplateReference != null && matrix.TemplateReference == null)
            {
                matrix.TemplateReference = TemplateReference;
                matrix.PropertyHolder.AddOrUpdate("TemplateReference", string.Join(".", TemplateReference));
            }
            if (SchemaIdentifiers != null && matrix.SchemaIdentifiers == null)
            {
                matrix.SchemaIdentifiers = SchemaIdentifiers;
                matrix.PropertyHolder.AddOrUpdate("SchemaIdentifiers", SchemaIdentifiers);
            }
            matrix.Type = Type;
            matrix.PropertyHolder.AddOrUpdate("Type", Type.ToString());
            // The addressing mode must be copied before the signal arrays are created below,
            // because CreateSignals and ReadSignal on the receiving matrix branch on it.
            matrix.AddressingMode = AddressingMode;
            matrix.PropertyHolder.AddOrUpdate("AddressingMode", AddressingMode.ToString());
            if (ParametersBasePath != null && matrix.ParametersBasePath == null)
            {
                matrix.ParametersBasePath = ParametersBasePath;
                matrix.HasInlineParameters = HasInlineParameters;
                matrix.PropertyHolder.AddOrUpdate("ParametersBasePath", string.Join(".", ParametersBasePath));
                matrix.PropertyHolder.AddOrUpdate("HasInlineParameters", HasInlineParameters);
            }
            // Signals are recreated rather than shared, so the receiving matrix owns its own
            // Signal objects. Only numbers are carried over, by replaying each one through
            // ReadSignal. That rebuilds the number index and slot order, but not labels or
            // connections.
            if (TargetCount!=0 && matrix.TargetCount == 0)
            {
                matrix.TargetCount = TargetCount;
                matrix.PropertyHolder.AddOrUpdate("TargetCount", (long)TargetCount);
                if (_targets != null)
                {
                    matrix._targets = matrix.CreateSignals(_targets.Length);
                    foreach (var target in Targets)
                    {
                        // The null check skips unfilled trailing slots of a non-linear array.
                        if (target != null)
                            matrix.ReadSignal(target.Number, matrix._targets, matrix._targetIndex);
                    }
                }
            }
            if (SourceCount != 0 && matrix.SourceCount == 0)
            {
                matrix.SourceCount = SourceCount;
                matrix.PropertyHolder.AddOrUpdate("SourceCount", (long)SourceCount);
                if (_sources != null)
                {
                    matrix._sources = matrix.CreateSignals(_sources.Length);
                    foreach (var source in Sources)
                    {
                        if (source != null)
                            matrix.ReadSignal(source.Number, matrix._sources, matrix._sourceIndex);
                    }
                }
            }
            // The label array itself is shared by reference. The receiving matrix registers itself
            // with its dispatcher for the same base path.
            if (_labels != null && matrix.Labels == null)
            {
                matrix._labels = _labels;
                if (_labels.Length != 0)
                {
                    matrix.UpdateDispatcher.RegisterSink(_labels[0].BasePath, matrix);
                }
            }
            return matrix;
        }

        /// <summary>
        /// Linear arrays are filled at once, with number equal to index; count 3 gives signals
        /// numbered 0, 1 and 2. Non-linear arrays start empty and are filled by ReadSignal.
        /// </summary>
        private Signal[] CreateSignals(int count)
        {
            var signals = new Signal[count];
            if (AddressingMode == MatrixAddressingMode.Linear)
            {
                for(var i=0; i<count; ++i)
                {
                    signals[i] = new Signal(this, i, i);
                }
            }
            return signals;
        }

        private Signal ReadSignal(int number, Signal[] signals, Dictionary<long, Signal> signalIndex)
        {
            // The array is null until a count has been received, so signals named before then are
            // dropped and null is returned.
            if (signals == null)
            {
                return null;
            }

            Signal signal = null;

            // Linear mode uses the number directly as the index. A signal found there is marked
            // present.
            if (AddressingMode == MatrixAddressingMode.Linear)
            {
                if ((number >= 0) && (number < signals.Length))
                {
                    signal = signals[number];
                    if (signal != null)
                    {
                        signal.IsPresent = true;
                    }
                }
            }
            else
            {
                // In non-linear mode a known number returns its signal. A new number takes the
                // next free slot, whose index is the dictionary count, so numbers 7 then 3 land in
                // slots 0 and 1. When the array is full the number is dropped and null is
                // returned.
                if (signalIndex.TryGetValue(number, out signal))
                {
                    return signal;
                }
                var index = signalIndex.Count;
                if (index < signals.Length)
                {
                    signal = new Signal(this, number, index);
                    signals[index] = signal;
                    signalIndex.Add(number, signal);
                }
            }

            return signal;
        }

        /// <summary>
        /// Raises <see cref="Refresh"/>.
        /// </summary>
        private void RaiseRefresh()
        {
            // The null-conditional call skips raising when there are no subscribers.
            Refresh?.Invoke(this, EventArgs.Empty);
        }

        void IParameterUpdateSink.NotifyParameter(int[] path, Ember.Dtd.Glow.Parameter glow)
        {
            // Updates are handled only while labels exist. A path for which StartsWith(basePath)
            // fails, or one shorter than two elements, is rejected with an ArgumentException.
            if (!_labels.IsNullOrEmpty())
            {
                var basePath = _labels[0].BasePath;
                if (!(path.StartsWith(basePath) && path.Length >= 2))
                    throw new ArgumentException("path");

                var doRefresh = false;

                // Only paths exactly two deeper than the base path are used. The second-to-last
                // element selects targets (1) or sources (2), and the last is the signal number.
                // For example, base {5,1} with path {5,1,2,9} sets the label of source 9. Any
                // other selector leaves signal null.
                if (path.Length == basePath.Length + 2)
                {
                    var signal = default(Signal);
                    switch (path[path.Length - 2])
                    {
                        case 1:
                            signal = GetTargetByNumber(path.Last());
                            break;
                        case 2:
                            signal = GetSourceByNumber(path.Last());
                            break;
                    }
                    if (signal != null)
                    {
                        var value = glow.Value;
                        // Only string values become labels. Other values leave the signal
                        // unchanged and cause no refresh.
                        if ((value != null) && (value.Type == Ember.Dtd.Glow.ParameterType.String))
                        {
                            signal.Label = value.AsString;
                            doRefresh = true;
                        }
                    }
                }
                if (doRefresh) RaiseRefresh();
            }
        }
    }
}
