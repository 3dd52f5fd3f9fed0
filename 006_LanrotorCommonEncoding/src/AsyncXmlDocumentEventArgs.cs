using System;

namespace Lanrotor.Common.Encoding
{
  /// <summary>
  /// Introduces a container of an XML document event argument.
  /// </summary>
  public sealed class AsyncXmlDocumentEventArgs<TState> : EventArgs
  {
    /// <summary>
    /// Contains the buffered bytes from the opening '&lt;' through the final '&gt;'.
    /// </summary>
    private readonly byte[] _data;

    /// <summary>
    /// Initializes a new event argument.
    /// </summary>
    internal AsyncXmlDocumentEventArgs(byte[] data, System.Text.Encoding encoding, TState state)
    {
      _data = data;

      // This is the encoding given to the decoder's constructor. It is not read from the
      // document's header.
      Encoding = encoding;
      State = state;
    }

    /// <summary>
    /// Retrieves the state passed to the XML input sequence for decoding.
    /// </summary>
    public TState State { get; }

    /// <summary>
    /// Retrieves the XML encoding referenced by the XML document.
    /// </summary>
    public System.Text.Encoding Encoding { get; }

    /// <summary>
    /// Retrieves the string representation of this XML document.
    /// </summary>
    public string GetXmlString(System.Text.Encoding encoding)
    {
      // Decodes the whole array on each call. Any encoding may be passed to reinterpret the same
      // bytes.
      return encoding.GetString(_data);
    }

    /// <summary>
    /// Retrieves the string representation of this XML document.
    /// </summary>
    public string GetXmlString()
    {
      return GetXmlString(Encoding);
    }
  }
}
