/*
 * Holds one enumeration value as an immutable index and name pair stored in a single tuple.
 * Equality compares index and name. The == and != operators handle reference and null cases, then
 * defer to the typed Equals. ToString writes the INDEX,NAME text that Parse reads.
 */
using Lanrotor.Common;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;
using System;
using System.Globalization;

namespace Lanrotor.Protocol.Framework.Gadgets
{
    [Immutable]
    [Serializable]
    public sealed class EnumerationEntry : IEquatable<EnumerationEntry>
    {
        /// <summary>
        /// Index is Item1 and name is Item2; the tuple is the only state, so hashing it agrees with
        /// Equals on index and name.
        /// </summary>
        private readonly Tuple<int, string> _tuple;
        public EnumerationEntry(string name, int index)
        {
            Contract.ArgumentNotNull(name, "name");
            _tuple = Tuple.Create(index, name);
        }
        public string Name
        {
            get
            {
                return _tuple.Item2;
            }
        }
        public int Index
        {
            get
            {
                return _tuple.Item1;
            }
        }
        public Tuple<int, string> AsTuple
        {
            get
            {
                return _tuple;
            }
        }
        public static bool operator ==(EnumerationEntry x, EnumerationEntry y)
        {
            // The casts force reference equality; one object operand per comparison is enough.
            // Using == on the uncast operands here would recurse into this operator.
            if ((object)x == y)
                return true;
            if ((object)x == null || (object)y == null)
                return false;
            return x.Equals(y);
        }
        public static bool operator !=(EnumerationEntry x, EnumerationEntry y)
        {
            return !(x == y);
        }
        public static EnumerationEntry Parse(string value)
        {
            Contract.ArgumentNotNull(value, "value");

            string[] values = value.SplitFast(',').AsArray();
            // Exactly two comma-separated pieces are accepted, for example "3,Red" gives index 3
            // and name "Red"; any other count throws FormatException.
            if(values.Length == 2)
            {
                int index = StringConverter.ToInt(values[0], 0, NumberStyles.Any);
                // The name piece is passed on as is, without trimming.
                return new EnumerationEntry(values[1], index);
            }
            else
            {
                throw new FormatException("EnumerationEntry.Parse failed due to an invalid format (" + value + "). The format is INDEX,NAME");
            }
        }
        public override bool Equals(object obj)
        {
            // Anything that is not an EnumerationEntry compares unequal; otherwise the typed
            // Equals decides.
            return obj != null && obj is EnumerationEntry && Equals(obj as EnumerationEntry);
        }
        public override int GetHashCode()
        {
            return _tuple.GetHashCode();
        }
        public override string ToString()
        {
            // The leading empty string makes the chain string concatenation, so index 3 and name
            // "Red" give "3,Red".
            return string.Empty + Index + "," + Name;
        }
        public bool Equals(EnumerationEntry other)
        {
            // The cast tests for null by reference instead of through the overloaded operator;
            // names compare with string equality, which is case-sensitive.
            return (object)other != null && Index == other.Index && Name == other.Name;
        }
    }
}
