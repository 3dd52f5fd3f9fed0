/*
 * Describes one named property that is either a leaf or a group. A leaf has a value type and the
 * value as text. A group carries sub-properties and leaves Type and ValueAsString null; a null
 * list of sub-items becomes an empty array.
 */
using System.Collections.Generic;
using Lanrotor.Common.Aop.ComponentModel;
using Lanrotor.Common.Types;

namespace EmberPlusView.Model
{
	[NotifyPropertyChanged]
	public sealed class ElementProperty : NotifyPropertyChanged
	{
		public ElementProperty(string name, Variant value)
		{
			Name = name;
			Type = value.Type;
			ValueAsString = value.AsString();
		}

		public ElementProperty(string name, IEnumerable<ElementProperty> subItems)
		{
			Name = name;
			HasSubItems = true;
			SubItems = subItems ?? new ElementProperty[0];
		}

		public string Name { get; }

		public VariantType? Type { get; private set; }

		public string ValueAsString { get; private set; }

		public bool HasSubItems { get; private set; }

		public IEnumerable<ElementProperty> SubItems { get; private set; }
	}
}
