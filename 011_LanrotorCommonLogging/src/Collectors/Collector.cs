using System;
using System.Collections.Generic;
using Lanrotor.Common.Types;


namespace Lanrotor.Common.Logging.Collectors
{
	/// <summary>
	/// Base of the log collectors: writes a message to the target only when its severity is enabled
	/// in the map, and holds the collector's custom properties by name.
	/// </summary>
	public abstract class Collector : ILogWriter
	{
		private readonly string _name;
		private readonly IReadOnlySeverityMap _map;
		private readonly Dictionary<string, Property<Variant>> _properties = new Dictionary<string, Property<Variant>>();

		/// <summary>
		/// The properties start with the given values; no change is signalled for them.
		/// </summary>
		protected Collector(string name, IReadOnlySeverityMap map, params Tuple<string, Variant>[] properties)
		{
			_name = name;
			_map = map;

			foreach (var property in properties)
			{
				_properties.Add(property.Item1, new Property<Variant>(property.Item1, property.Item2, Property_Changed));
			}
		}

		public string Name => _name;

		public Property<Variant> this[string name] => _properties[name];

		public bool IsEnabled(Severity severity)
		{
			return _map.GetState(severity);
		}

		public void Write(Severity severity, string message)
		{
			if (IsEnabled(severity))
			{
				WriteToTarget(severity, message);
			}
		}

		protected abstract void WriteToTarget(Severity severity, string message);

		protected virtual void OnCustomPropertyChanged(Property<Variant> property)
		{
		}

		private void Property_Changed(string name)
		{
			OnCustomPropertyChanged(_properties[name]);
		}
	}
}
