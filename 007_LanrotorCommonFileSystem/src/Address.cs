namespace Lanrotor.Common.FileSystem
{
    using System;
    using Lanrotor.Common.Validation;
    using Lanrotor.Common.Extensions;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents an address for a file which can be located inside a file system.
    /// </summary>
    [DebuggerDisplay("{Path}")]
    public sealed class Address : IEquatable<Address>
    {
        #region Fields

        /// <summary>
        /// Represents the default separator ( / ) of the virtual path.
        /// </summary>
        public const char Separator = '/';

        /// <summary>
        /// The derived parts are computed from the normalized _path on first read and then cached.
        /// Since _path never changes, each value stays valid for the life of the instance.
        /// </summary>
        private readonly Lazy<string> _directory;
        private readonly Lazy<string> _name;
        private readonly Lazy<string> _nameWithoutExtension;
        private readonly Lazy<string> _extension;
        private readonly Lazy<string[]> _elements;
        private readonly string _path;
        private static readonly String SeparatorAsString = new string(Separator, 1);
        private static readonly char[] SeparatorAsArray = new char[1] { Separator };

        /// <summary>
        /// Represents the root address.
        /// </summary>
        public static readonly Address Root = new Address(string.Empty + Separator);

        #endregion // Fields

        #region Constructor

        /// <summary>
        /// Creates a new instance of the <see cref="Address"/> class.
        /// </summary>
        /// <param name="path">
        /// The virtual file system path. 
        /// </param>
        public Address(string path)
        {
            // Validated before normalization, so the check applies to the caller's raw string.
            Contract.Argument(path.IsVisible(), "path", "path must be a visible string.");

            // For example, "a\b:c/" becomes "/a/bc". All members below work on this normalized
            // form.
            _path = Normalize(path);
            _directory = new Lazy<string>(() => GetDirectory(_path));
            _name = new Lazy<string>(() => GetName(_path));
            _nameWithoutExtension = new Lazy<string>(() => GetNameWithoutExtension(_path));
            _extension = new Lazy<string>(() => GetExtension(_path));
            // Empty entries are dropped, so the root "/" has zero elements. "/a//b" yields "a" and
            // "b", even though Path keeps the double separator.
            _elements = new Lazy<string[]>(() => Path.Split(SeparatorAsArray, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Avoids a doubled separator under the root: "/" plus "x" gives "/x", while "/a" plus "x"
        /// gives "/a/x".
        /// </summary>
        internal Address(Address parent, string name)
            : this(parent.IsRoot ? parent.Path + name : parent.Path + Separator + name)
        {
        }

        #endregion // Constructor

        #region Properties

        /// <summary>
        /// Presents the number of elements. A root entry always has a count of 0.
        /// </summary>
        public int Count
        {
            get
            {
                return _elements.Value.Length;
            }
        }

        /// <summary>
        /// Determines whether this address is pointing to the virtual file system root.
        /// </summary>
        public bool IsRoot
        {
            get
            {
                // Compares normalized paths, so inputs such as "\" and "/" both count as root.
                return this.Path == Address.Root.Path;
            }
        }

        /// <summary>
        /// Represents the virtual path.
        /// </summary>
        public string Path
        {
            get
            {
                return _path;
            }
        }

        /// <summary>
        /// Represents the directory path.
        /// </summary>
        public string Directory
        {
            get
            {
                return _directory.Value;
            }
        }

        /// <summary>
        /// Represents the file name.
        /// </summary>
        public string Name
        {
            get
            {
                return _name.Value;
            }
        }

        /// <summary>
        /// Representes the file name without extension.
        /// </summary>
        public string NameWithoutExtension
        {
            get
            {
                return _nameWithoutExtension.Value;
            }
        }

        /// <summary>
        /// Represents the file extension.
        /// </summary>
        public string Extension
        {
            get
            {
                return _extension.Value;
            }
        }

        /// <summary>
        /// Represents the path seperated into its elements.
        /// </summary>
        public IEnumerable<string> Elements
        {
            get
            {
                return _elements.Value;
            }
        }

        /// <summary>
        /// Represents the path elements at a specified index.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/>.
        /// </returns>
        public String this[int index]
        {
            get
            {
                // Throws IndexOutOfRangeException for an index outside 0 to Count - 1. The root
                // has no valid index.
                return _elements.Value[index];
            }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Joins path elements to a new address instance.
        /// </summary>
        /// <param name="elements">
        /// The path elements seperated by (/).
        /// </param>
        /// <returns>
        /// A <see cref="Address"/> instance.
        /// </returns>
        public static Address Join(params string[] elements)
        {
            Contract.ArgumentNotNull(elements, "elements");
            Contract.Argument(
                elements.All(element => element != null),
                "elements");

            // Only the ends of each element are trimmed, so Join("/a/", "b/c") gives "/a/b/c". An
            // empty element leaves a doubled separator, as in "/a//b".
            return new Address(string.Join(SeparatorAsString, elements.Select(element => element.Trim(Separator))));
        }

        /// <summary>
        /// Joins the existing path elements to a new address and appends the element.
        /// </summary>
        /// <param name="element">
        /// The path element to append.
        /// </param>
        /// <returns>
        /// A <see cref="Address"/> instance.
        /// </returns>
        public Address Join(string element)
        {
            Contract.ArgumentNotNull(element, "element");
            Contract.Argument(!element.Contains(Separator), "element", "element must not contain the separator character (/).");

            return new Address(this, element.Trim(Separator));
        }

        /// <summary>
        /// Joins two addresses into one new address.
        /// </summary>
        /// <param name="other">
        /// The address which should be joined with the current instance.
        /// </param>
        /// <returns>
        /// A <see cref="Address"/> instance.
        /// </returns>
        public Address Join(Address other)
        {
            Contract.ArgumentNotNull(other, "other");

            // The root acts as the identity. Otherwise both paths are normalized and start with
            // "/", so plain concatenation is enough: "/a" and "/b" give "/a/b".
            return this.IsRoot == true ? other : other.IsRoot == true ? this : new Address(this._path + other._path);
        }

        /// <summary>
        /// Determines whether the current address is a parent of the other address.
        /// </summary>
        /// <param name="other">
        /// The other address to test.
        /// </param>
        /// <returns>
        /// True if the current address is a parent of the other address otherwise false.
        /// </returns>
        public Boolean IsParentOf(Address other)
        {
            if (other == null)
            {
                return false;
            }

            // An address counts as its own parent.
            if (other.Path == this.Path)
            {
                return true;
            }

            // Appending the separator keeps "/a" from matching "/ab". The root path already ends
            // in "/", so nothing is added there. For example, "/a" is a parent of "/a/b".
            return other != null && other.Count > this.Count && other.Path.StartsWith(this.IsRoot ? this.Path : this.Path + Separator);
        }

        /// <summary>
        /// Determines whether the specified address is normalized.
        /// </summary>
        /// <param name="address">
        /// The address to test.
        /// </param>
        /// <returns>
        /// True if the specified address is normalized otherwise false.
        /// </returns>
        internal static Boolean IsNormalized(Address address)
        {
            if (address == null)
            {
                return false;
            }

            return IsNormalized(address._path);
        }

        /// <summary>
        /// Determines whether the specified address string is normalized.
        /// </summary>
        /// <param name="address">
        /// The address string to test.
        /// </param>
        /// <returns>
        /// True if the specified address string is normalized otherwise false.
        /// </returns>
        internal static Boolean IsNormalized(string address)
        {
            if (address == null)
            {
                return false;
            }

            // Only invisible strings and strings containing ':' are rejected here; FileSystem
            // relies on this to refuse aliases and names with a colon. Backslashes and a missing
            // leading "/" are not checked.
            return address.IsVisible() && address.Contains(':') == false;
        }

        /// <summary>
        /// Returns a string representation of this Address instance.
        /// </summary>
        public override String ToString()
        {
            return String.Format("Address (Path = {0})", this.Path);
        }

        /// <summary>
        /// Compares two objects for equality;
        /// </summary>
        /// <param name="obj">
        /// Any object.
        /// </param>
        /// <returns>
        /// return <c>true</c> if the two objects are considered identical; otherwise <c>false</c>
        /// </returns>
        public override Boolean Equals(object obj)
        {
            return obj != null && obj is Address && Equals(obj as Address);
        }

        /// <summary>
        /// Generates a hash code for the current instance.
        /// </summary>
        /// <returns>
        /// An integer hash code.
        /// </returns>
        public override Int32 GetHashCode()
        {
            // Built from the normalized path to stay consistent with Equals. Comparison is
            // ordinal, so "/A" and "/a" differ.
            return _path.GetHashCode();
        }

        /// <summary>
        /// Determines of two objects are equal
        /// </summary>
        public static Boolean operator ==(Address x, Address y)
        {
            // Null checks use ReferenceEquals, because == on Address inside this operator would
            // call back into it.
            return ReferenceEquals(x, y) || (ReferenceEquals(x, null) == false && ReferenceEquals(y, null) == false && x.Equals(y));
        }

        /// <summary>
        /// Determines of two objects are not equal
        /// </summary>
        public static Boolean operator !=(Address x, Address y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Normalized the specified path to ensure a uniform virtual path representation.
        /// </summary>
        /// <param name="path">
        /// The path to normalize.
        /// </param>
        /// <returns>
        /// A normalized string representation of the specified path.
        /// </returns>
        private static String Normalize(String path)
        {
            // A shortcut only: the general steps would trim "/" to an empty string, and
            // NormalizeRoot would restore it.
            if (path == "/")
            {
                return path;
            }

            // Backslashes are replaced before TrimEnd so that a trailing "\" is trimmed too. For
            // example, "C:\Data\" becomes "C/Data" here and "/C/Data" after NormalizeRoot.
            path = path.Replace('\\', Separator).Replace(":", String.Empty).TrimEnd(Separator);
            return NormalizeRoot(path);
        }

        private static String NormalizeRoot(String path)
        {
            // An empty string becomes the root; inputs such as "///" end up empty after trimming.
            if (path.Length == 0 || path[0] != Address.Separator)
            {
                return Separator + path;
            }

            return path;
        }

        /// <summary>
        /// Returns the directory part of the specified path.
        /// </summary>
        /// <param name="path">
        /// The path to search for the directory part.
        /// </param>
        /// <returns>
        /// The directory part of the specified path.
        /// </returns>
        private static String GetDirectory(String path)
        {
            // For example, "/a/b.txt" gives "/a". "/a" has its only separator at index 0, so it
            // gives the root.
            var index = path.LastIndexOf(Separator);

            // NOTE: There is no index or it is the first character of the normalized address.
            if (index < 1)
            {
                // NOTE: Return root since the path does not have a parent path.
                return "/";
            }
            return path.Substring(0, index);
        }

        /// <summary>
        /// Returns the file name part of the specified path.
        /// </summary>
        /// <param name="path">
        /// The path
        /// </param>
        /// <returns>
        /// The file name part.
        /// </returns>
        private static String GetName(String path)
        {
            var index = path.LastIndexOf(SeparatorAsString);

            // For example, "/a/b.txt" gives "b.txt", and the root gives an empty name.
            return index < 0 ? path : path.Substring(index + 1);
        }

        private static String GetNameWithoutExtension(String path)
        {
            var name = GetName(path);
            var index = name.LastIndexOf('.');

            // A dot at index 0 does not start an extension, so ".config" stays whole.
            // "archive.tar.gz" gives "archive.tar".
            return index < 1 ? name : name.Substring(0, index);
        }

        private static String GetExtension(String path)
        {
            var name = GetName(path);
            var index = name.LastIndexOf('.');

            // Unlike the name above, a leading dot counts here, so ".config" yields "config". "a."
            // yields an empty extension.
            return index == -1 ? String.Empty : name.Substring(index + 1);
        }

        #endregion // Methods

        #region IEquatable<Address> implementation

        /// <summary>
        /// Determines whether the current object equals to another object of the same type.
        /// </summary>
        /// <param name="other">
        /// The object to compare with.
        /// </param>
        /// <returns>
        /// True if the current object equals otherwise false. 
        /// </returns>
        public Boolean Equals(Address other)
        {
            // Equality is ordinal on the normalized path, so "a\b" and "/a/b" are equal addresses.
            return other != null && this._path == other._path;
        }

        #endregion // IEquatable<Address>
    }
}
