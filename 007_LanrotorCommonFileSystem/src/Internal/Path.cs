using System.Linq;

namespace Lanrotor.Common.FileSystem.Internal
{
    /// <summary>
    /// Represents a path of the operating system, the counterpart of a virtual <see cref="Address"/>.
    /// </summary>
    internal sealed class Path
    {
        private Path(string value)
        {
            Value = value;
        }

        /// <summary>Gets the operating system path.</summary>
        public string Value { get; }

        /// <summary>
        /// Where the volume separator is the directory separator (Unix) the address path is the
        /// path itself; otherwise the first element is the drive, so "/C/Data" gives "C:\Data".
        /// </summary>
        public static Path FromAddress(Address address)
        {
            if (System.IO.Path.VolumeSeparatorChar == System.IO.Path.DirectorySeparatorChar)
                return new Path(address.Path);

            var elements = address.Elements.ToArray();
            if (elements.Length == 0)
                return new Path(string.Empty);

            return new Path(elements[0] + System.IO.Path.VolumeSeparatorChar + System.IO.Path.DirectorySeparatorChar
                + string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), elements.Skip(1)));
        }

        public static Path Parse(string value)
        {
            return new Path(value);
        }

        public Address ToAddress()
        {
            return new Address(Value);
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
