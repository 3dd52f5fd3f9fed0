/*
 * Sends colored trace text to an external viewer over a local named pipe called "CommTrace", and
 * also acts as a log collector that picks colors per severity. Every instance and the static Trace
 * and Debug helpers share one static pipe. TryGetPipe returns the cached connection, or makes a
 * non-blocking connect attempt once the last attempt is outside a five-second window. Write sends
 * asynchronously and drops the shared pipe on any failure, so a later call reconnects after the
 * wait. Colors per severity live in an instance map seeded with the same defaults as the
 * configurable properties, and OnCustomPropertyChanged rewrites its entries from
 * "Foreground;Background" strings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Lanrotor.Common;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;


namespace Lanrotor.Common.Logging.Collectors
{
	public sealed class CommTrace : Collector
	{
		/// <summary>
		/// Each value is sent as one byte plus 0x41 in the header; values run from 0 to 15 with 7
		/// unused, so the encoded byte is at most 0x50.
		/// </summary>
		public enum Foreground : byte
		{
			Red = 0,
			Green = 1,
			Yellow = 2,

			Blue = 3,
			Magenta = 4,
			Cyan = 5,

			FullContrast = 6,
			DarkRed = 8,
			DarkGreen = 9,

			DarkYellow = 10,
			DarkBlue = 11,
			DarkMagenta = 12,

			DarkCyan = 13,
			Gray = 14,
			DarkGray = 15
		}

		/// <summary>
		/// Values cover 0 to 15 with no gap and are encoded the same way as Foreground, so Black
		/// (15) becomes 0x50.
		/// </summary>
		public enum Background : byte
		{
			DarkRed = 0,
			DarkGreen = 1,
			DarkYellow = 2,

			DarkBlue = 3,
			DarkMagenta = 4,
			DarkCyan = 5,

			Gray = 6,
			DarkGray = 7,

			Red = 8,
			Green = 9,
			Yellow = 10,

			Blue = 11,
			Magenta = 12,
			Cyan = 13,

			White = 14,
			Black = 15
		}


		/// <summary>
		/// The member name text is the property key; Unknown is the fallback when a changed
		/// property name matches no other member.
		/// </summary>
		public enum Property
		{
			Unknown,

			DebugMessageColor,
			NoticeMessageColor,
			InformationalMessageColor,
			WarningMessageColor,
			ErrorMessageColor,
		}

	    /// <summary>
	    /// Uses SeverityMap.Enabled as the severity filter.
	    /// </summary>
	    public CommTrace()
			: this(SeverityMap.Enabled)
		{ }

		/// <summary>
		/// Current colors per severity, read by WriteToTarget; it covers all six Severity values,
		/// but only the five with a matching Property can change, so Critical stays Red on Black.
		/// </summary>
		private readonly Dictionary<Severity, Tuple<Foreground, Background>> _severityToColorMap = new Dictionary<Severity,Tuple<Foreground,Background>>()
		{
			[Severity.Debug] = Tuple.Create(global::Lanrotor.Common.Logging.Collectors.CommTrace.Foreground.Gray, global::Lanrotor.Common.Logging.Collectors.CommTrace.Background.Black),
			[Severity.Informational] = Tuple.Create(global::Lanrotor.Common.Logging.Collectors.CommTrace.Foreground.Gray, global::Lanrotor.Common.Logging.Collectors.CommTrace.Background.Black),
			[Severity.Notice] = Tuple.Create(global::Lanrotor.Common.Logging.Collectors.CommTrace.Foreground.Gray, global::Lanrotor.Common.Logging.Collectors.CommTrace.Background.Black),
			[Severity.Warning] = Tuple.Create(global::Lanrotor.Common.Logging.Collectors.CommTrace.Foreground.Yellow, global::Lanrotor.Common.Logging.Collectors.CommTrace.Background.Black),
			[Severity.Error] = Tuple.Create(global::Lanrotor.Common.Logging.Collectors.CommTrace.Foreground.Red, global::Lanrotor.Common.Logging.Collectors.CommTrace.Background.Black),
			[Severity.Critical] = Tuple.Create(global::Lanrotor.Common.Logging.Collectors.CommTrace.Foreground.Red, global::Lanrotor.Common.Logging.Collectors.CommTrace.Background.Black)
		};

		/// <summary>
		/// Registers the collector as "CommTrace" with one color property per Property member, each
		/// holding the same default as _severityToColorMap, so the properties and the map agree
		/// until a property changes.
		/// </summary>
		public CommTrace(IReadOnlySeverityMap map)
			: base("CommTrace", map,
				MakeProperty(global::Lanrotor.Common.Logging.Collectors.CommTrace.Property.DebugMessageColor,           global::Lanrotor.Common.Logging.Collectors.CommTrace.Foreground.Gray, global::Lanrotor.Common.Logging.Collectors.CommTrace.Background.Black),
				MakeProperty(global::Lanrotor.Common.Logging.Collectors.CommTrace.Property.NoticeMessageColor,           global::Lanrotor.Common.Logging.Collectors.CommTrace.Foreground.Gray, global::Lanrotor.Common.Logging.Collectors.CommTrace.Background.Black),
				MakeProperty(global::Lanrotor.Common.Logging.Collectors.CommTrace.Property.InformationalMessageColor,    global::Lanrotor.Common.Logging.Collectors.CommTrace.Foreground.Gray, global::Lanrotor.Common.Logging.Collectors.CommTrace.Background.Black),
				MakeProperty(global::Lanrotor.Common.Logging.Collectors.CommTrace.Property.WarningMessageColor,          global::Lanrotor.Common.Logging.Collectors.CommTrace.Foreground.Yellow, global::Lanrotor.Common.Logging.Collectors.CommTrace.Background.Black),
				MakeProperty(global::Lanrotor.Common.Logging.Collectors.CommTrace.Property.ErrorMessageColor,            global::Lanrotor.Common.Logging.Collectors.CommTrace.Foreground.Red, global::Lanrotor.Common.Logging.Collectors.CommTrace.Background.Black))
		{ }

		/// <summary>
		/// Looks up the base-class property whose name is the enum member's name, for example
		/// "WarningMessageColor".
		/// </summary>
		public Common.Property<global::Lanrotor.Common.Types.Variant> this[global::Lanrotor.Common.Logging.Collectors.CommTrace.Property property]
		{
			get { return this[property.ToString()]; }
		}

		/// <summary>
		/// Puts a seven-byte header in front of the message; with no pipe available the message is
		/// dropped without error, and pipe failures never reach the caller because Write handles
		/// them.
		/// </summary>
		public static void Trace(Foreground foreground, Background background, string message)
		{
			Contract.ArgumentNotNull(message, "message");

			NamedPipeClientStream pipe;
			if (TryGetPipe(out pipe))
			{
                Encoding enc = Encoding.ASCII;
				// ASCII gives one byte per character, so length equals message.Length and the
				// buffer fits exactly; characters outside ASCII are encoded as '?'.
				int length = enc.GetByteCount(message);

				// Bytes 0 to 6 are the header, with the background code at index 3 and the
				// foreground code at index 6, and the text starts at index 7. Example: Yellow on
				// Black puts 2+0x41=0x43 at index 6 and 15+0x41=0x50 at index 3.
				var buffer = new byte[7 + length];
				buffer[0] = 0xB;
				buffer[1] = 0x7E;
				buffer[2] = 0x42;	// B
				buffer[3] = (byte) (((byte) background) + 0x41);	// +65 to make it printable
				buffer[4] = 0x7E;
				buffer[5] = 0x43;	// C
				buffer[6] = (byte) (((byte) foreground) + 0x41);	// +65 to make it printable
				enc.GetBytes(message, 0, message.Length, buffer, 7);

				Write(pipe, buffer, 0, buffer.Length);
			}
		}

		/// <summary>
		/// Calls to this overload are removed by the compiler unless the calling code defines
		/// DEBUG; the background is fixed to Black.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Debug(Foreground foreground, string message)
		{
			Trace(foreground, global::Lanrotor.Common.Logging.Collectors.CommTrace.Background.Black, message);
		}

		/// <summary>
		/// Same as Trace, but removed at call sites compiled without DEBUG.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Debug(Foreground foreground, Background background, string message)
		{
			Trace(foreground, background, message);
		}



		protected override void WriteToTarget(Severity severity, string message)
		{
			Contract.ArgumentNotNull(message, "message");

			// Throws KeyNotFoundException for a severity missing from the map; all six defined
			// values are present.
			Tuple<Foreground, Background> colors = _severityToColorMap[severity];
			Trace(colors.Item1, colors.Item2, message);
		}

		/// <summary>
		/// The name picks the Property member, s_propertyToSeverity turns it into a severity, and
		/// the value's first part is the foreground and the second the background, with Gray and
		/// Black used when a part is missing. Example: "Yellow;Black" on WarningMessageColor sets
		/// Warning to Yellow on Black. A name that parses to Unknown has no entry in
		/// s_propertyToSeverity, so that lookup throws KeyNotFoundException.
		/// </summary>
		protected override void OnCustomPropertyChanged(Property<global::Lanrotor.Common.Types.Variant> property)
		{
			var propertyId = EnumType.Parse<Property>(property.Name, false, global::Lanrotor.Common.Logging.Collectors.CommTrace.Property.Unknown);
			var colors = property.Value.AsString().Split(';');
			if (colors != null)
			{
				var foreground = (colors.Length > 0 ? EnumType.Parse(colors[0], false, global::Lanrotor.Common.Logging.Collectors.CommTrace.Foreground.Gray) : global::Lanrotor.Common.Logging.Collectors.CommTrace.Foreground.Gray);
				var background = (colors.Length > 1 ? EnumType.Parse(colors[1], false, global::Lanrotor.Common.Logging.Collectors.CommTrace.Background.Black) : global::Lanrotor.Common.Logging.Collectors.CommTrace.Background.Black);

				Severity severity = s_propertyToSeverity[propertyId];
				_severityToColorMap[severity] = Tuple.Create(foreground, background);
			}
		}

		/// <summary>
		/// Joining enums to a string uses their member names, so Yellow and Black give
		/// "Yellow;Black", the format OnCustomPropertyChanged splits.
		/// </summary>
		private static Tuple<string, global::Lanrotor.Common.Types.Variant> MakeProperty(Property property, Foreground foreground, Background background)
		{
			return Tuple.Create(property.ToString(),
				new global::Lanrotor.Common.Types.Variant(foreground + ";" + background));
		}



		/// <summary>
		/// Shared by every instance and the static helpers; TryGetPipe reads it without the lock,
		/// and it is replaced or cleared only under s_sync.
		/// </summary>
		private static NamedPipeClientStream s_pipe;
		/// <summary>
		/// Time of the last connect attempt or pipe disposal, used to space out reconnects.
		/// </summary>
		private static DateTime s_lastConnectAttempt;
		private static readonly Dictionary<Property, Severity> s_propertyToSeverity = new Dictionary<Property, Severity>()
		{
			[Property.DebugMessageColor] = Severity.Debug,
			[Property.NoticeMessageColor] = Severity.Notice,
			[Property.InformationalMessageColor] = Severity.Informational,
			[Property.WarningMessageColor] = Severity.Warning,
			[Property.ErrorMessageColor] = Severity.Error,
		};

		/// <summary>
		/// Guards s_pipe and s_lastConnectAttempt.
		/// </summary>
		private static readonly object s_sync = new object();

		/// <summary>
		/// Returns the cached pipe at once when present; otherwise, under s_sync, tries one connect
		/// unless the previous attempt is inside the five-second window, and caches the result,
		/// which may be null.
		/// </summary>
		private static bool TryGetPipe(out NamedPipeClientStream pipe)
		{
			pipe = s_pipe;
			if (pipe != null)
			{
				return true;
			}

			var utcNow = DateTime.UtcNow;

			lock (s_sync)
			{
				//	if we failed to make a connection previously, let's wait a bit before we retry
				if (!s_lastConnectAttempt.Expired(utcNow, TimeSpan.FromSeconds(5)))
				{
					return false;
				}
				// Recorded before trying, so a failed attempt also starts the wait.
				s_lastConnectAttempt = utcNow;

				try
				{
					pipe = new NamedPipeClientStream(".", "CommTrace", PipeDirection.Out);
					pipe.Connect(0);	// 0ms so that it won't wait for CommTrace to launch
				}
				catch (IOException)
				{
					pipe.Close();
					pipe = null;
				}
				catch (TimeoutException)
				{
					pipe.Close();
					pipe = null;
				}

				s_pipe = pipe;
			}

			return (pipe != null);
		}

		/// <summary>
		/// Starts an asynchronous write and returns without waiting; EndWrite and Flush run in the
		/// callback. A failure in starting or completing the write disposes the shared pipe, so
		/// later Trace calls reconnect once the wait has passed.
		/// </summary>
		private static void Write(NamedPipeClientStream pipe, byte[] encodedData, int offset, int length)
		{
			try
			{
				pipe.BeginWrite(encodedData, offset, length, result =>
				{
					try
					{
						pipe.EndWrite(result);
						pipe.Flush();
					}
					catch (ObjectDisposedException) { DisposePipe(); }
					catch (IOException) { DisposePipe(); }
				}, null);
			}
			catch { DisposePipe(); }
		}

		/// <summary>
		/// Resets the attempt time so the five-second wait counts from the disposal; the null check
		/// makes repeated calls from several failing writes do nothing.
		/// </summary>
		private static void DisposePipe()
		{
			lock (s_sync)
			{
				if (s_pipe != null)
				{
					s_lastConnectAttempt = DateTime.UtcNow;
					s_pipe.Dispose();
					s_pipe = null;
				}
			}
		}
	}
}
