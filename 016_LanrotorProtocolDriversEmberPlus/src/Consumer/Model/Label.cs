/*
 * A writable, mutable label attached to a signal of a matrix. Setting Value stores the text
 * locally, flags the Value property as dirty in the packed state word and propagates the dirty
 * state to the parent signal through DirtyState. RequestSetValue sends the text to the device as a
 * SetParameter. That command targets the path the matrix derives from the parent signal's type and
 * this label's index.
 */
using System;
using Ember.Dtd.Glow;
using Lanrotor.Common.Types;
using Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Commands;
using Lanrotor.Protocol.Framework;
using Lanrotor.Protocol.Framework.Gadgets.Model;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Model
{
    internal sealed class Label : Lanrotor.Protocol.Drivers.Label
    {
        private readonly Matrix _matrix;
        private String _value;
        /// <summary>
        /// Bit state read and written only through DirtyState; it holds both the overall dirty flag
        /// and the set of dirty properties.
        /// </summary>
        private UInt32 _state;

        public Label(Matrix matrix, Signal parent, String value)
        {
            Parent = parent;
            _matrix = matrix;
            _value = value;
        }

        public override Signal Parent { get; }

        #region ILabel Members

        public override Boolean IsWriteable
        {
            get {
                return true;
            }
        }
        public override Property DirtyFlags
        {
            get {
                return DirtyState.GetDirtyProperties(_state);
            }
        }
        public override Boolean IsMutable
        {
            get {
                return true;
            }
        }
        public override String Value
        {
            get {
                return _value;
            }
            set {
                // Null or unchanged values are ignored, so they set no dirty flags.
                if (_value != value && value != null) {
                    _value = value;
                    _state = DirtyState.SetDirtyProperty(_state, Property.Value);

                    // Propagates the dirty flag to the parent signal as well as to this label.
                    DirtyState.Set(ref _state, true, Parent);
                }
            }
        }

        #endregion
        #region ILabel Members

        public override Boolean IsDirty
        {
            get {
                return DirtyState.GetDirtyState(_state);
            }
            set {
                DirtyState.Set(ref _state, value, Parent);
            }
        }

        #endregion
        #region ILabel Members

        protected override void RequestSetValue(IMessageQueue queue, String value)
        {
            // The path comes from the parent's signal type and this label's Index. Only the
            // command is queued here; _value is left as it is.
            var path = _matrix.GetPathForSignalLabel(Parent.Type, Index);
            var command = new SetParameter(new[] { Tuple.Create(path, new Variant(value)) });
            queue.Enqueue(command);
        }
        #endregion
    } // End of Class Label
} // End of Namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Model
