/*
 * Keeps an element's properties in an observable list, with a name-to-position index for lookup.
 * Adding an existing name replaces the entry at the same position, so bound views keep their
 * order, while a new name is appended. Every public add goes through one private path, which calls
 * the factory exactly once.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lanrotor.Common.Types;

namespace EmberPlusView.Model
{
	internal sealed class ElementPropertyHolder
	{
		private readonly Dictionary<string, int> _propertiesIndex = new Dictionary<string, int>();
		private readonly ObservableCollection<ElementProperty> _properties = new ObservableCollection<ElementProperty>();

		public IEnumerable<ElementProperty> Properties => _properties;

		public void AddOrUpdate(string name, Variant value)
		{
			AddOrUpdate(name, () => new ElementProperty(name, value));
		}

		/// <summary>
		/// Turns an enumeration into a group property whose entries hold each value, with null
		/// values stored as 0.
		/// </summary>
		public void AddOrUpdate(string name, IEnumerable<KeyValuePair<string, long?>> enumeration)
		{
			var enumProperties = enumeration
				.Select(tuple => new ElementProperty(tuple.Key, new Variant(tuple.Value ?? 0L)))
				.ToArray();

			AddOrUpdate(name, () => new ElementProperty(name, enumProperties));
		}

		public void AddOrUpdate(string name, ElementProperty property)
		{
			AddOrUpdate(name, () => property);
		}

		public ElementProperty Get(string name)
		{
			var index = 0;
			if (_propertiesIndex.TryGetValue(name, out index))
			{
				return _properties[index];
			}

			return null;
		}

		/// <summary>
		/// Both structures are cleared together so that no index can point past the emptied list.
		/// </summary>
		public void Clear()
		{
			_properties.Clear();
			_propertiesIndex.Clear();
		}

		private void AddOrUpdate(string name, System.Func<ElementProperty> factory)
		{
			var index = 0;
			if (_propertiesIndex.TryGetValue(name, out index))
			{
				_properties[index] = factory();
			}
			else
			{
				// The index is recorded as the list's current count before appending, so it
				// matches the slot the new property fills.
				index = _properties.Count;
				_propertiesIndex.Add(name, index);
				_properties.Add(factory());
			}
		}
	}
}
