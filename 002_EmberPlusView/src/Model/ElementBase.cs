/*
 * Base of the element tree shown for an endpoint. Each element knows its endpoint, parent, number
 * and numeric path, keeps named properties in a property holder, and keeps its children in an
 * observable collection. Children share one comparer, which is pushed down the whole subtree when
 * an element is added. Children can be added quietly and announced later in a single notification.
 * Directory requests go to the endpoint as either a parameter or a node request, depending on the
 * element's runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EmberPlusView.Remote;
using Lanrotor.Common.Aop.ComponentModel;
using Lanrotor.Protocol.Drivers;

namespace EmberPlusView.Model
{
	[NotifyPropertyChanged]
	[System.Diagnostics.DebuggerDisplay("{" + nameof(Identifier) + "}:{" + nameof(Description) + "}")]
	internal abstract class ElementBase : VisualItem
	{
		private readonly ElementPropertyHolder _propertyHolder;
		private readonly ObservableCollectionEx<ElementBase> _children = new ObservableCollectionEx<ElementBase>();
		private string _pathAsString;

		protected ElementBase(Endpoint endpoint, ElementBase parent, int number, int[] path)
		{
			_propertyHolder = new ElementPropertyHolder();

			Endpoint = endpoint;
			Parent = parent;
			Number = number;
			Path = path;

			IsTemplate = false;
		}

		public Endpoint Endpoint { get; }

		public ElementBase Parent { get; }

		public int Number { get; }

		public int[] Path { get; }

		/// <summary>
		/// Walks up the parents, collecting identifiers, and puts the root's endpoint path in place
		/// of the root's identifier. For example, Gain under Mixer under the root becomes
		/// "&lt;endpoint path&gt;/Mixer/Gain". The string is built on first read and then cached.
		/// </summary>
		[IsDependentOn("Parent")]
		[IsDependentOn(nameof(Identifier))]
		public string PathAsString
		{
			get
			{
				if (_pathAsString == null)
				{
					var path = new LinkedList<string>(new[] { Identifier });

					var current = Parent;
					while (!current.IsRoot)
					{
						path.AddFirst(current.Identifier);
						current = current.Parent;
					}

					path.AddFirst(current.Endpoint.PathAsString);
					_pathAsString = string.Join("/", path);
				}

				return _pathAsString;
			}
		}

		public string Identifier { get; protected set; }

		public string Description { get; protected set; }

		public bool? IsOnline { get; protected set; }

		public bool IsTemplate { get; protected set; }

		[IsDependentOn("Parent")]
		public bool IsRoot => Parent == null;

		public IEnumerable<ElementProperty> Properties => _propertyHolder.Properties;

		public bool HasChildren => _children.Any();

		public int ChildrenCount => _children.Count;

		public IEnumerable<ElementBase> Children => _children;

		/// <summary>
		/// Only ever grows the capacity; a smaller request leaves it unchanged.
		/// </summary>
		public void Reserve(int capacity)
		{
			_children.Capacity = Math.Max(_children.Capacity, capacity);
		}

		/// <summary>
		/// The new element and its descendants take this node's comparer before insertion. Passing
		/// notify as false lets callers add many children and then raise one NotifyCollection.
		/// </summary>
		public void Add(ElementBase element, bool notify)
		{
			element.SetComparer(_children.Comparer);

			if (notify)
			{
				_children.Add(element);
			}
			else
			{
				_children.AddWithoutNotification(element);
			}
		}

		public void NotifyCollection()
		{
			_children.NotifyCollectionChanged();
		}

		/// <summary>
		/// Clears depth-first, emptying each child's properties and children before this node's own
		/// list is cleared.
		/// </summary>
		public void ClearSubnodes()
		{
			_propertyHolder.Clear();

			foreach (var child in _children)
			{
				child.ClearSubnodes();
			}

			_children.Clear();
		}

		public virtual void RequestGetDirectory(Endpoint endpoint)
		{
			if (endpoint == null) return;

			if (this is Parameter)
			{
				endpoint.RequestGetDirectory(Path, EntityType.Parameter);
			}
			else
			{
				endpoint.RequestGetDirectory(Path, EntityType.Node);
			}
		}

		public abstract ElementBase Clone(ElementBase parent);

		public abstract void AssignPropertiesTo(ElementBase element);

		public abstract TResult Accept<TState, TResult>(IElementVisitor<TState, TResult> visitor, TState state);

		protected ElementPropertyHolder PropertyHolder => _propertyHolder;

		/// <summary>
		/// Applies the comparer recursively so every descendant collection orders its children the
		/// same way.
		/// </summary>
		protected void SetComparer(IComparer<ElementBase> comparer)
		{
			_children.Comparer = comparer;

			foreach (var child in _children)
			{
				child.SetComparer(comparer);
			}
		}

		protected override IEnumerable<VisualItem> SubItems => _children;
	}
}
