using System;
using System.Collections.Generic;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Encoding
{
  /// <summary>
  /// Introduces an XML document decoder that is based on the Finite-State-Machine design pattern.
  /// </summary>
  /// <remarks>
  /// This decoder allows us to scan potentially infinite XML streams easily.
  /// </remarks>
  public sealed class AsyncXmlDecoder<TState>
  {
    /// <summary>
    /// Represents the internal state controlling the underlying Finite-State-Machine.
    /// </summary>
    private enum State
    {
      /// <summary>
      /// Idle state.
      /// </summary>
      Idle,

      /// <summary>
      /// Scanning state.
      /// </summary>
      Scanning,

      /// <summary>
      /// Tag start state.
      /// </summary>
      TagStart,

      /// <summary>
      /// In closing tag state.
      /// </summary>
      InClosingTag,

      /// <summary>
      /// In opening tag state.
      /// </summary>
      InOpeningTag,

      /// <summary>
      /// In header state.
      /// </summary>
      InHeader,

      /// <summary>
      /// In a text within an opening tag state.
      /// </summary>
      TextInOpeningTag,

      /// <summary>
      /// A slash within an opening tag has been detected.
      /// </summary>
      SlashInOpeningTag,

      /// <summary>
      /// A text has been detected.
      /// </summary>
      Text
    }

    /// <summary>
    /// Holds every byte of the document being collected, starting with the '&lt;' that opened it,
    /// and is emptied by Discard after each report or abandoned document.
    /// </summary>
    private readonly List<byte> _buffer = new List<byte>();
    private readonly System.Text.Encoding _encoding;

    private byte _input;
    /// <summary>
    /// The byte is widened to a char without decoding, so each check compares the raw byte value
    /// against an ASCII marker.
    /// </summary>
    private char _inputAsAscii;
    private State _state;
    /// <summary>
    /// Counts opening tags ended with '&gt;' minus closing tags; a document is reported when the
    /// count returns to zero after a closing or self-closing tag.
    /// </summary>
    private int _tags;

    /// <summary>
    /// Initializes a new decoder instance.
    /// </summary>
    public AsyncXmlDecoder(System.Text.Encoding encoding)
    {
      Contract.ArgumentNotNull(encoding, nameof(encoding));

      _encoding = encoding;
    }

    /// <summary>
    /// Occurs when a document has been decoded.
    /// </summary>
    public event EventHandler<AsyncXmlDocumentEventArgs<TState>> DocumentDecoded;

    /// <summary>
    /// Initializes the internal state.
    /// </summary>
    public void Discard()
    {
      // Also used internally, so the decoder returns to Idle and ignores bytes until the next '<'.
      _tags = 0;
      _state = State.Idle;

      _buffer.Clear();
    }

    /// <summary>
    /// Parses the specified binary representation of an XML document scanning for an occurrence of a valid document representation.
    /// </summary>
    public void Parse(byte[] data, int offset, int length, TState state)
    {
      Contract.ArgumentNotNull(data, nameof(data));
      Contract.ArgumentWithinRange(data, offset, length);

      // Machine state survives between calls, so a document may span several Parse calls; the
      // reported state is the one passed to the call in which the document completes.
      for (var i = 0; i < length; i++)
      {
        _input = data[offset + i];
        _inputAsAscii = (char) _input;

        switch (_state)
        {
          case State.Idle:
            ParseIdle();
            break;
          case State.Scanning:
            Parse();
            break;
          case State.TagStart:
            ParseTagStart();
            break;
          case State.InClosingTag:
            ParseInClosingTag(state);
            break;
          case State.InOpeningTag:
            ParseInOpeningTag();
            break;
          case State.InHeader:
            ParseInHeader();
            break;
          case State.TextInOpeningTag:
            ParseTextInOpeningTag();
            break;
          case State.SlashInOpeningTag:
            ParseSlashInOpeningTag(state);
            break;
          case State.Text:
            ParseText();
            break;
        }
      }
    }

    /// <summary>
    /// Appends the input into the internal buffer.
    /// </summary>
    private void Push()
    {
      _buffer.Add(_input);
    }

    /// <summary>
    /// Appends the input into the internal buffer and transfers the finite-state-machine to the specified state.
    /// </summary>
    private void Push(State state)
    {
      _buffer.Add(_input);
      _state = state;
    }

    /// <summary>
    /// Decodes input while the finite-state-machine is in idle state.
    /// </summary>
    private void ParseIdle()
    {
      if (_inputAsAscii != '<')
      {
        return;
      }

      // Any earlier leftovers are dropped so that the reported document always begins with this
      // '<'.
      Discard();
      Push(State.TagStart);
    }

    /// <summary>
    /// Decodes input while the finite-state-machine is in tag start state.
    /// </summary>
    private void ParseTagStart()
    {
      switch (_inputAsAscii)
      {
        case '/':
          Push(State.InClosingTag);
          break;
        case '?':
        case '!':
          Push(State.InHeader);
          break;
        default:
          Push(State.InOpeningTag);
          break;
      }
    }

    /// <summary>
    /// Decodes input while the finite-state-machine is in header state.
    /// </summary>
    private void ParseInHeader()
    {
      if (_inputAsAscii == '>')
      {
        // A header such as "<?...?>" does not change the tag count, and its bytes stay in the
        // buffer ahead of the root element.
        Push(State.Scanning);
        return;
      }

      Push();
    }

    /// <summary>
    /// Decodes input while the finite-state-machine is in closing tag state.
    /// </summary>
    private void ParseInClosingTag(TState state)
    {
      switch (_inputAsAscii)
      {
        // A quote inside a closing tag abandons the whole document and drops all buffered bytes.
        case '"':
          Discard();
          return;
        case '>':
          Push(State.Scanning);
          // The '>' is pushed before the count drops, so the reported bytes end with the closing
          // '>'.
          _tags--;
          break;
        default:
          Push();
          return;
      }

      if (_tags < 0)
      {
        Discard();
        return;
      }

      if (_tags != 0)
      {
        return;
      }

      // Must run before Discard; the notification copies the buffer, and clearing it first would
      // report an empty document.
      NotifyDocumentDecoded(state);
      Discard();
    }

    /// <summary>
    /// Decodes input while the finite-state-machine is in opening tag state.
    /// </summary>
    private void ParseInOpeningTag()
    {
      switch (_inputAsAscii)
      {
        // Inside a quoted attribute value, '>' and '/' do not end the tag.
        case '"':
          Push(State.TextInOpeningTag);
          break;
        case '>':
          // Only tags closed with a plain '>' raise the count; self-closing tags leave it
          // unchanged.
          _tags++;
          Push(State.Scanning);
          break;
        case '/':
          Push(State.SlashInOpeningTag);
          break;
        default:
          Push();
          break;
      }
    }

    /// <summary>
    /// Decodes input while the finite-state-machine is in slash in opening tag state.
    /// </summary>
    private void ParseSlashInOpeningTag(TState state)
    {
      switch (_inputAsAscii)
      {
        case '>':
        {
          Push(State.Scanning);

          // At depth zero a self-closing tag is a complete document on its own, for example
          // "<a/>".
          if (_tags != 0)
          {
            return;
          }

          NotifyDocumentDecoded(state);
          Discard();
          break;
        }
        default:
          // A '/' that is not followed by '>' abandons the document.
          Discard();
          break;
      }
    }

    /// <summary>
    /// Decodes input while the finite-state-machine is in text inside opening tag state.
    /// </summary>
    private void ParseTextInOpeningTag()
    {
      if (_inputAsAscii == '"')
      {
        Push(State.InOpeningTag);
        return;
      }

      Push();
    }

    /// <summary>
    /// Decodes input while the finite-state-machine is in text state.
    /// </summary>
    private void ParseText()
    {
      if (_inputAsAscii == '"')
      {
        Push(State.Scanning);
        return;
      }

      Push();
    }

    /// <summary>
    /// Decodes input while the finite-state-machine is in scanning state.
    /// </summary>
    private void Parse()
    {
      switch (_inputAsAscii)
      {
        // A '"' in content is plain text; XML content cannot hold a '<' that does not start a tag,
        // so no quoted run is skipped here.
        case '<':
          Push(State.TagStart);
          break;
        default:
          Push();
          break;
      }
    }

    /// <summary>
    /// Notifies the event handler <see cref="DocumentDecoded"/> for event.
    /// </summary>
    private void NotifyDocumentDecoded(TState state)
    {
      // The handler gets its own array from List<T>.ToArray, so the Discard that follows does not
      // affect it.
      DocumentDecoded.Raise(this, new AsyncXmlDocumentEventArgs<TState>(_buffer.ToArray(), _encoding, state));
    }
  }
}
