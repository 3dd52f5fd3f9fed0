/*
 * Writes log messages to the console, optionally coloring each by severity. Colors come from an
 * instance map seeded with the same defaults as the collector's configurable properties.
 * OnCustomPropertyChanged keeps the map and the _useColors flag in step with property changes, and
 * WriteToTarget reads both on every write.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Common;
using Lanrotor.Common.Validation;


namespace Lanrotor.Common.Logging.Collectors
{
	public sealed class ConsoleWriter : Collector
	{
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
		/// Property key of the boolean coloring switch, registered with a default of true.
		/// </summary>
		public const string UseColorsPropertyName = "UseColors";

		/// <summary>
		/// Maps each color property to the severity it sets; Critical has no entry, so its color
		/// stays at the initial Red on Black.
		/// </summary>
		private static readonly Dictionary<Property, Severity> s_propertyToSeverity = new Dictionary<Property, Severity>()
		{
			[Property.DebugMessageColor] = Severity.Debug,
			[Property.NoticeMessageColor] = Severity.Notice,
			[Property.InformationalMessageColor] = Severity.Informational,
			[Property.WarningMessageColor] = Severity.Warning,
			[Property.ErrorMessageColor] = Severity.Error,
		};


		/// <summary>
		/// Cached copy of the UseColors property value, updated in OnCustomPropertyChanged.
		/// </summary>
		bool _useColors;


		private readonly Dictionary<Severity, Tuple<ConsoleColor, ConsoleColor>> _severityToColorMap = new Dictionary<Severity,Tuple<ConsoleColor,ConsoleColor>>()
		{
			[Severity.Debug] = Tuple.Create(ConsoleColor.Gray, ConsoleColor.Black),
			[Severity.Informational] = Tuple.Create(ConsoleColor.Gray, ConsoleColor.Black),
			[Severity.Notice] = Tuple.Create(ConsoleColor.Gray, ConsoleColor.Black),
			[Severity.Warning] = Tuple.Create(ConsoleColor.Yellow, ConsoleColor.Black),
			[Severity.Error] = Tuple.Create(ConsoleColor.Red, ConsoleColor.Black),
			[Severity.Critical] = Tuple.Create(ConsoleColor.Red, ConsoleColor.Black)
		};

		/// <summary>
		/// Registers as "Console" with UseColors true plus color defaults matching
		/// _severityToColorMap.
		/// </summary>
		public ConsoleWriter(IReadOnlySeverityMap map)
			: base("Console", map,
				Tuple.Create<string, global::Lanrotor.Common.Types.Variant>(global::Lanrotor.Common.Logging.Collectors.ConsoleWriter.UseColorsPropertyName, new global::Lanrotor.Common.Types.Variant(true)),
				MakeProperty(global::Lanrotor.Common.Logging.Collectors.ConsoleWriter.Property.DebugMessageColor,           global::System.ConsoleColor.Gray, global::System.ConsoleColor.Black),
				MakeProperty(global::Lanrotor.Common.Logging.Collectors.ConsoleWriter.Property.NoticeMessageColor,           global::System.ConsoleColor.Gray, global::System.ConsoleColor.Black),
				MakeProperty(global::Lanrotor.Common.Logging.Collectors.ConsoleWriter.Property.InformationalMessageColor,    global::System.ConsoleColor.Gray, global::System.ConsoleColor.Black),
				MakeProperty(global::Lanrotor.Common.Logging.Collectors.ConsoleWriter.Property.WarningMessageColor,          global::System.ConsoleColor.Yellow, global::System.ConsoleColor.Black),
				MakeProperty(global::Lanrotor.Common.Logging.Collectors.ConsoleWriter.Property.ErrorMessageColor,            global::System.ConsoleColor.Red, global::System.ConsoleColor.Black))
		{
			_useColors = true;
		}

		public Common.Property<global::Lanrotor.Common.Types.Variant> this[global::Lanrotor.Common.Logging.Collectors.ConsoleWriter.Property property]
		{
			get { return this[property.ToString()]; }
		}


		/// <summary>
		/// The setter only writes the property; the getter reads _useColors, which changes when
		/// OnCustomPropertyChanged handles that property.
		/// </summary>
		public bool UseColors
		{
			get { return _useColors; }
			set { this[global::Lanrotor.Common.Logging.Collectors.ConsoleWriter.UseColorsPropertyName].Value = new global::Lanrotor.Common.Types.Variant(value); }
		}


		/// <summary>
		/// Console colors are set before writing and left in place afterwards; with colors off the
		/// console keeps its current colors, which after switching off are Gray on Black.
		/// </summary>
		protected override void WriteToTarget(Severity severity, string message)
		{
			if (_useColors)
			{
				Tuple<ConsoleColor, ConsoleColor> colors = _severityToColorMap[severity];
				global::System.Console.ForegroundColor = colors.Item1;
				global::System.Console.BackgroundColor = colors.Item2;
			}
			global::System.Console.Write(message);
		}

		protected override void OnCustomPropertyChanged(Property<global::Lanrotor.Common.Types.Variant> property)
		{
			// Handled first and returned from, because the color parsing below does not apply to
			// this name.
			if (property.Name == UseColorsPropertyName)
			{
				_useColors = property.Value.AsBool();
				if (!_useColors)
				{
					global::System.Console.ForegroundColor = ConsoleColor.Gray;
					global::System.Console.BackgroundColor = ConsoleColor.Black;
				}
				return;
			}

			// Same format as MakeProperty's defaults, for example "Red;Black"; a missing part
			// falls back to Gray foreground or Black background, and a name that parses to Unknown
			// throws KeyNotFoundException at the s_propertyToSeverity lookup.
			var propertyId = EnumType.Parse<Property>(property.Name, false, global::Lanrotor.Common.Logging.Collectors.ConsoleWriter.Property.Unknown);
			var colors = property.Value.AsString().Split(';');
			if (colors != null)
			{
				var foreground = colors.Length > 0 ? EnumType.Parse<ConsoleColor>(colors[0], false, ConsoleColor.Gray) : global::System.ConsoleColor.Gray;
				var background = colors.Length > 1 ? EnumType.Parse<ConsoleColor>(colors[1], false, ConsoleColor.Black) : global::System.ConsoleColor.Black;

				Severity severity = s_propertyToSeverity[propertyId];
				_severityToColorMap[severity] = Tuple.Create(foreground, background);
			}
		}

		/// <summary>
		/// Enum names joined with ';', so Gray and Black give "Gray;Black".
		/// </summary>
		private static Tuple<string, global::Lanrotor.Common.Types.Variant> MakeProperty(Property property, ConsoleColor foreground, ConsoleColor background)
		{
			return Tuple.Create(property.ToString(),
				new global::Lanrotor.Common.Types.Variant(foreground + ";" + background));
		}
	}
}
