/*
 * Writes log messages to a file that is opened lazily on first use and reopened only after a
 * 30-second back-off. WriteToTarget gets the stream from GetFileStreamOrNull, optionally prefixes
 * a local timestamp, and starts an asynchronous write. The completion handler ends the write,
 * flushes it, and closes the file once it reaches MaxSize. Close clears the shared _stream field
 * atomically and stamps the retry time, so the next write reopens the file no sooner than 30
 * seconds later. Settings live in the base property store and are mirrored into private fields
 * whenever a property changes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Types;

namespace Lanrotor.Common.Logging.Collectors
{
  public sealed class FileWriter : Collector, IDisposable
  {
    public const string MaxSizePropertyName = "MaxSize";
    public const string LogTimeStampPropertyName = "LogTimeStamp";
    public const string AppendTimeStampToFilenamePropertyName = "AppendTimeStampToFilename";
    public const string AppendContentPropertyName = "AppendContent";
    public const string FilenamePropertyName = "Filename";
    public const string DirectoryPropertyName = "Directory";

    private long _maxSize;
    private bool _logTimeStamp;
    private bool _appendTimeStampToFilename;
    private bool _appendToExistingFile;
    private string _filename;
    private string _directory;
    private FileStream _stream;
    /// <summary>
    /// UTF-8 is used for every message, and the bytes are written exactly as produced, with nothing
    /// added.
    /// </summary>
    private readonly Encoding _encoding = Encoding.UTF8;
    /// <summary>
    /// Holds the time of the last open attempt or Close, in UTC. GetFileStreamOrNull refuses to
    /// open a file until 30 seconds have passed since this time.
    /// </summary>
    private DateTime _lastAttemptToOpenFile;

    /// <summary>
    /// Registers the defaults with the base property store, then copies them into fields so the
    /// write path does not look up properties. The default MaxSize of 1073741824 bytes is 1 GiB.
    /// </summary>
    public FileWriter(string name, IReadOnlySeverityMap map)
      : base(name, map,
        Tuple.Create<string, Variant>(MaxSizePropertyName, 1073741824L),
        Tuple.Create<string, Variant>(LogTimeStampPropertyName, true),
        Tuple.Create<string, Variant>(AppendTimeStampToFilenamePropertyName, false),
        Tuple.Create<string, Variant>(AppendContentPropertyName, false),
        Tuple.Create<string, Variant>(FilenamePropertyName, "Logfile.log"),
        Tuple.Create<string, Variant>(DirectoryPropertyName, string.Empty)
    )
    {
      _maxSize = this[MaxSizePropertyName].Value.AsInt64();
      _logTimeStamp = this[LogTimeStampPropertyName].Value.AsBool();
      _appendTimeStampToFilename = this[AppendTimeStampToFilenamePropertyName].Value.AsBool();
      _appendToExistingFile = this[AppendContentPropertyName].Value.AsBool();
      _filename = this[FilenamePropertyName].Value.AsString();
      _directory = this[DirectoryPropertyName].Value.AsString();
    }

    ~FileWriter()
    {
      Dispose(false);
    }

    /// <summary>
    /// The setter only writes to the property store. The cached field that writes actually use is
    /// updated in OnCustomPropertyChanged.
    /// </summary>
    public long MaxSize
    {
      get { return this[MaxSizePropertyName].Value.AsInt64(); }
      set { this[MaxSizePropertyName].Value = value; }
    }

    public bool LogTimeStamp
    {
      get { return this[LogTimeStampPropertyName].Value.AsBool(); }
      set { this[LogTimeStampPropertyName].Value = value; }
    }

    public bool AppendTimeStampToFilename
    {
      get { return this[AppendTimeStampToFilenamePropertyName].Value.AsBool(); }
      set { this[AppendTimeStampToFilenamePropertyName].Value = value; }
    }

    public bool AppendContent
    {
      get { return this[AppendContentPropertyName].Value.AsBool(); }
      set { this[AppendContentPropertyName].Value = value; }
    }

    public string Filename
    {
      get { return this[FilenamePropertyName].Value.AsString(); }
      set { this[FilenamePropertyName].Value = value; }
    }

    public string Directory
    {
      get { return this[DirectoryPropertyName].Value.AsString(); }
      set { this[DirectoryPropertyName].Value = value; }
    }

    /// <summary>
    /// Drops the message silently when no stream can be had, for example while the 30-second reopen
    /// back-off is still running.
    /// </summary>
    protected override void WriteToTarget(Severity severity, string message)
    {
      var stream = GetFileStreamOrNull();
      if (stream != null)
      {
        if (_logTimeStamp)
        {
          message = $"[{DateTime.Now.ToString("yyyy-MM-dd - HH:mm:ss.fff")}] " + message;
        }

        try
        {
          var data = _encoding.GetBytes(message);
          // The stream is passed as the async state so the completion handler flushes and checks
          // the same stream that received the write, even if _stream has been replaced since.
          stream.BeginWrite(data, 0, data.Length, FileStream_WriteCompletedHandler, stream);
        }
        catch (ObjectDisposedException)
        {
          // The stream is already disposed, so the field is only cleared here and not closed
          // again.
          Atomic.InterlockedGetAndSet(ref _stream, null);
        }
        catch (NotSupportedException)
        {
          Close();
        }
        catch (IOException)
        {
          Close();
        }
      }
    }

    protected override void OnCustomPropertyChanged(Property<Variant> property)
    {
      base.OnCustomPropertyChanged(property);
      switch (property.Name)
      {
      case AppendContentPropertyName:
        _appendToExistingFile = property.Value.AsBool();
        break;
      case AppendTimeStampToFilenamePropertyName:
        _appendTimeStampToFilename = property.Value.AsBool();
        break;
      case DirectoryPropertyName:
        _directory = property.Value.AsString();
        // A null directory is stored back as empty, which makes GetFileStreamOrNull fall back to
        // the entry assembly's directory.
        if (_directory == null)
        {
          _directory = string.Empty;
          property.Value = _directory;
        }
        break;
      case FilenamePropertyName:
        _filename = property.Value.AsString();
        if (_filename.IsNullOrEmpty())
        {
          _filename = "LogFile.log";
          property.Value = _filename;
        }
        break;
      case LogTimeStampPropertyName:
        _logTimeStamp = property.Value.AsBool();
        break;
      case MaxSizePropertyName:
        // Negative values become 0, and 0 turns off the size limit because the completion handler
        // checks _maxSize > 0.
        _maxSize = Math.Max(0, property.Value.AsInt64());
        break;
      }
    }

    /// <summary>
    /// The disposing flag is ignored, so the finalizer and Dispose both just close the stream.
    /// </summary>
    private void Dispose(bool disposing)
    {
      Close();
    }

    private void FileStream_WriteCompletedHandler(IAsyncResult result)
    {
      var state = result.AsyncState as FileStream;
      try
      {
        state.EndWrite(result);
        state.Flush();
        // For example, with MaxSize 1048576, the first write that brings the file to 1 MiB or more
        // closes it. Thirty seconds later a new file is opened: the same file is recreated unless
        // AppendContent is set, or a newly timestamped name is used if AppendTimeStampToFilename
        // is set.
        if (_maxSize > 0 && state.Length >= _maxSize)
        {
          Close();
        }
      }
      catch (ObjectDisposedException)
      {
        Close();
      }
      catch (InvalidOperationException)
      {
        Close();
      }
      catch (NotSupportedException)
      {
        Close();
      }
      catch (IOException)
      {
        Close();
      }
    }

    private void Close()
    {
      var time = DateTime.UtcNow;
      // Swapping in null first means only one caller gets the old stream to dispose, so concurrent
      // Close calls never dispose it twice.
      var current = Atomic.InterlockedGetAndSet(ref _stream, null);
      _lastAttemptToOpenFile = time;
      if (current != null)
      {
        try
        {
          current.Flush();
        }
        catch { }

        try
        {
          current.Dispose();
        }
        catch { }
      }
    }

    /// <summary>
    /// Returns the open stream, or tries to open one. It returns null during the back-off window or
    /// when opening fails, and every failure is swallowed.
    /// </summary>
    private FileStream GetFileStreamOrNull()
    {
      var stream = Atomic.InterlockedGet(ref _stream);
      if (stream == null)
      {
        var dir = _directory;
        var filename = Path.GetFileNameWithoutExtension(_filename);
        var ext = Path.GetExtension(_filename);
        var time = DateTime.UtcNow;

        // The attempt time is recorded before the open is tried, so a failed open also waits 30
        // seconds before the next try.
        if (_lastAttemptToOpenFile.Expired(time, TimeSpan.FromSeconds(30)))
        {
          _lastAttemptToOpenFile = time;
        }
        else
        {
          return null;
        }

        if (ext.IsNullOrEmpty())
        {
          ext = ".log";
        }

        // A Filename of "app" produces "app.log", or "app yyyy-MM-dd HH-mm-ss.log" in local time
        // when the timestamp option is on.
        if (_appendTimeStampToFilename)
        {
          filename += $" {DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss")}{ext}";
        }
        else
        {
          filename += ext;
        }

        string combined;

        // A directory that does not exist as given is taken as relative to the entry assembly's
        // folder, and an empty one means that folder itself. If the result still does not exist,
        // File.Open throws DirectoryNotFoundException, which is caught below.
        if (!System.IO.Directory.Exists(dir))
        {
          var entry_location = Assembly.GetEntryAssembly().Location;
          if (dir.IsNullOrEmpty())
          {
            dir = Path.GetDirectoryName(entry_location);
          }
          else
          {
            dir = Path.Combine(Path.GetDirectoryName(entry_location), dir);
          }
        }
        combined = Path.Combine(dir, filename);
        try
        {
          // FileShare.Read lets other processes read the log while it is being written.
          var fileMode = _appendToExistingFile ? FileMode.Append : FileMode.Create;

          stream = File.Open(combined, fileMode, FileAccess.Write, FileShare.Read);
          // If another thread installed a stream first, the stream opened here is disposed and the
          // existing one is used instead, so _stream never holds two streams.
          var old = Atomic.InterlockedGetAndSetIfEqual(ref _stream, null, stream);
          if (old != null)
          {
            stream.Dispose();
            stream = old;
          }
        }
        catch (ArgumentException) { }
        catch (PathTooLongException) { }
        catch (DirectoryNotFoundException) { }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        catch (NotSupportedException) { }
      }
      return stream;
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
