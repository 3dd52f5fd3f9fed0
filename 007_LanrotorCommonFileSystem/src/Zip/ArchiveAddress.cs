/*
 * Holds a path inside a zip archive both as the raw entry name and as its '/'-separated segments,
 * with empty segments dropped. A trailing '/' marks a directory, and the empty path is the root.
 * Equality and hashing use the raw string, so 'a/' and 'a' are different addresses.
 */
using System;
using System.Linq;
using Lanrotor.Common.Extensions;

namespace Lanrotor.Common.FileSystem.Zip
{
  internal sealed class ArchiveAddress : IEquatable<ArchiveAddress>
  {
    public static readonly char Separator = '/';
    public static readonly string SeparatorAsString = Separator.ToString();
    private static readonly char[] s_separatorAsArray = { Separator };

    private readonly string _path;
    private readonly string[] _tokens;

    public ArchiveAddress(string path)
    {
      _path = path;
      // RemoveEmptyEntries drops the empty piece after a trailing separator: 'a/b/' and 'a/b' both
      // give [a, b], so Count is 2.
      _tokens = path.Split(s_separatorAsArray, StringSplitOptions.RemoveEmptyEntries);
    }

    public int Count => _tokens.Length;
    public bool IsRoot => _path.Length == 0;
    public bool IsDirectory => _path.EndsWith(SeparatorAsString);
    public string Path => _path;

    public string Directory
    {
      get
      {
        // The parent path carries no trailing separator: 'a/b/c.txt' gives 'a/b', and one segment
        // or none gives an empty string.
        if (Count <= 1)
          return string.Empty;
        return string.Join(SeparatorAsString, _tokens, 0, Count - 1);
      }
    }

    public string Name
    {
      get
      {
        if (Count <= 0)
          return string.Empty;
        return _tokens[Count - 1];
      }
    }

    public string this[int index] => _tokens[index];

    public bool IsParentOf(ArchiveAddress path)
    {
      // The root is parent of every address, itself included. Otherwise a prefix match with more
      // segments counts, so any descendant qualifies, not only direct children.
      return _path == string.Empty || path._path.StartsWith(_path) && path.Count > Count;
    }

    public ArchiveAddress GetPartialAddress(int tokensToInclude)
    {
      if (tokensToInclude == Count)
        return this;

      var path = string.Join(SeparatorAsString, _tokens, 0, tokensToInclude);
      var tokens = _tokens.Take(tokensToInclude).ToArray();
      // A separator is appended when segments were dropped, since the prefix is then a directory,
      // or when this address was a directory: 'a/b.txt' cut to 1 gives 'a/'.
      if (tokens.Length < Count || IsDirectory)
        path += SeparatorAsString;
      return new ArchiveAddress(path, tokens);
    }

    private ArchiveAddress(string path, string[] tokens)
    {
      _path = path;
      _tokens = tokens;
    }

    public ArchiveAddress AppendDirectory(string name)
    {
      // Each branch keeps exactly one separator before the name: 'a/'+'x' gives 'a/x/', 'a'+'x'
      // gives 'a/x/', and root+'x' gives 'x/'.
      if (IsDirectory)
        return new ArchiveAddress(_path + name + SeparatorAsString);
      else if (_path.IsVisible())
        return new ArchiveAddress(_path + SeparatorAsString + name + SeparatorAsString);
      else
        return new ArchiveAddress(_path + name + SeparatorAsString);
    }

    public ArchiveAddress AppendFile(string name)
    {
      if (IsDirectory)
        return new ArchiveAddress(_path + name);
      else if (_path.IsVisible())
        return new ArchiveAddress(_path + SeparatorAsString + name);
      else
        return new ArchiveAddress(name);
    }

    public Address ToAddress(string mount)
    {
      var tokens = new string[] { mount }.Concat(_tokens);
      // The mount name becomes the first segment: 'm' with 'a/b/' gives 'm/a/b', because joining
      // tokens drops the trailing directory mark.
      return new Address(string.Join(string.Empty + Separator, tokens));
    }

    public override bool Equals(object obj)
    {
      return obj != null && obj is ArchiveAddress && Equals(obj as ArchiveAddress);
    }

    public bool Equals(ArchiveAddress other)
    {
      return other._path == _path;
    }

    public override int GetHashCode()
    {
      return _path.GetHashCode();
    }

    public override string ToString()
    {
      return _path;
    }
  }
}
