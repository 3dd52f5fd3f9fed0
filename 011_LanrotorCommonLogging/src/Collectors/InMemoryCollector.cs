/*
 * Buffers log messages in a thread pipe and hands them out in batches through the Flushed event. A
 * flush drains everything queued and raises the event once with an array. It is triggered either
 * when the count of writes since the last flush exceeds Capacity, or by a timer that fires every
 * 1000 ms by default. Disposing stops the timer but leaves queued messages unflushed.
 */
using System;
using System.Linq;
using System.Threading;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Types;

namespace Lanrotor.Common.Logging.Collectors
{
  public sealed class InMemoryCollector : Collector, IDisposable
  {
    public const string CapacityPropertyName = "Capacity";
    public const string FlushPeriodPropertyName = "FlushPeriod";
    public const string FlushThresholdPropertyName = "FlushThreshold";

    public sealed class FlushedEventArgs : EventArgs
    {
      internal FlushedEventArgs(InMemoryCollector collector, LogMessage[] messages)
      {
        Collector = collector;
        Messages = messages;
      }

      public InMemoryCollector Collector { get; }
      public LogMessage[] Messages { get; }
    }

    public event EventHandler<FlushedEventArgs> Flushed;

    private readonly Timer _timer;
    private readonly ThreadPipe<LogMessage> _messages = new ThreadPipe<LogMessage>(1024, 16);
    /// <summary>
    /// Counts writes since the last flush. It is compared with _capacity on each write and reset by
    /// Flush.
    /// </summary>
    private volatile int _count;
    private long _capacity;
    private long _threshold;
    private bool _disposed;

    public InMemoryCollector(string name, IReadOnlySeverityMap map)
      : base(name, map, Tuple.Create<string, Variant>(CapacityPropertyName, 4096), Tuple.Create<string, Variant>(FlushPeriodPropertyName, 1000), Tuple.Create<string, Variant>(FlushThresholdPropertyName, 16))
    {
      _capacity = Capacity;
      _timer = new Timer(Tick, null, TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(1000));
    }

    ~InMemoryCollector()
    {
      Dispose(false);
    }

    public int Capacity
    {
      get { return this[CapacityPropertyName].Value.AsInt32(); }
      set { this[CapacityPropertyName].Value = value; }
    }

    public int FlushPeriod
    {
      get { return this[FlushPeriodPropertyName].Value.AsInt32(); }
      set { this[FlushPeriodPropertyName].Value = value; }
    }

    public int FlushThreshold
    {
      get { return this[FlushThresholdPropertyName].Value.AsInt32(); }
      set { this[FlushThresholdPropertyName].Value = value; }
    }

    /// <summary>
    /// The counter is reset before the pipe is drained, and no event is raised when nothing was
    /// queued. The call may run on the timer thread.
    /// </summary>
    public void Flush()
    {
      _count = 0;
      var messages = _messages.Receive().ToArray();
      if (messages.Length != 0)
      {
        Flushed.Raise(this, new FlushedEventArgs(this, messages));
      }
    }

    protected override void WriteToTarget(Severity severity, string message)
    {
      _messages.Send(new LogMessage(severity, message));
      _count++;
      // With the default Capacity of 4096, the 4097th write since the last flush triggers a
      // synchronous flush on the writer's thread.
      if (_count > _capacity)
      {
        Flush();
      }
    }

    protected override void OnCustomPropertyChanged(Property<Variant> property)
    {
      base.OnCustomPropertyChanged(property);
      if (property.Name == CapacityPropertyName)
      {
        // Capacity is clamped to between 0 and 64000. With 0, every write flushes immediately
        // because 1 > 0.
        _capacity = Math.Min(Math.Max(0, property.Value.AsInt64()), 64000);
      }
      else if (property.Name == FlushThresholdPropertyName)
      {
        _threshold = property.Value.AsInt32();
      }
      else if (property.Name == FlushPeriodPropertyName)
      {
        // A period of 0 stops the timer, and any positive value below 100 ms is raised to 100 ms.
        // For example, 50 becomes 100 and 250 stays 250.
        var period = Math.Max(0, property.Value.AsInt32());
        if (period == 0) // disable timer
        {
          _timer.Change(TimeSpan.FromMilliseconds(-1), TimeSpan.FromMilliseconds(-1));
        }
        else
        {
          if (period < 100)
          {
            period = 100; // Don't allow more frequent than 100ms
          }
          _timer.Change(TimeSpan.FromMilliseconds(period), TimeSpan.FromMilliseconds(period));
        }
      }
    }

    private void Tick(object unused)
    {
      Flush();
    }

    /// <summary>
    /// Only the timer needs releasing. The _disposed flag keeps a second call from disposing the
    /// timer again.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        _disposed = true;
        _timer.Dispose();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
