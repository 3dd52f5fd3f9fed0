using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Lanrotor.Common.Aop.ComponentModel
{
    /// <summary>A helper class which supports <see cref="INotifyPropertyChanged" /> implementation within other classes. This class will raise the <see cref="INotifyPropertyChanged.PropertyChanged" /> event for dependent properties when a property changes.</summary>
    public class NotifyPropertyChangedImpl
    {
        /// <summary>
        /// The cache is per thread, so each thread builds its own map per type and needs no lock
        /// for this dictionary.
        /// </summary>
        [ThreadStatic]
        private static System.Collections.Generic.Dictionary<System.Type, ConcurrentDictionary<string, PropertyInfo[]>> t_typeMap;
        private readonly System.Type _targetType;
        /// <summary>
        /// Filled lazily on first raise and then reused for this instance's lifetime.
        /// </summary>
        private ConcurrentDictionary<string, PropertyInfo[]> _propertyDependencies;

        /// <summary>Constructs an instance using the specified target.</summary>
        /// <param name="target">The target.</param>
        /// <exception cref="System.ArgumentNullException">target</exception>
        public NotifyPropertyChangedImpl(INotifyPropertyChangedWithDependencies target)
        {
            if (target == null)
            {
                throw new System.ArgumentNullException("target");
            }
            Target = target;
            _targetType = target.GetType();
        }

        /// <summary>Gets the target object.</summary>
        public INotifyPropertyChangedWithDependencies Target { get; }

        /// <summary>Raises the property changed event for the property with the specified name, along with any dependent properties.</summary>
        /// <param name="propertyName">Name of the property.</param>
        public void RaisePropertyChangedUsingDependencies(string propertyName)
        {
            // The named property is raised before any dependents, so listeners see the source
            // change first.
            Target.RaisePropertyChanged(propertyName);

            // Deferred so objects that never raise pay no reflection or cache cost.
            if (_propertyDependencies == null)
            {
                _propertyDependencies = GetPropertyDependencies();
            }

            // Each property name is scanned once per type and thread; the array lists properties
            // carrying IsDependentOn for that name, inherited attributes included. A cycle of
            // dependencies recurses without end and overflows the stack.
            foreach (PropertyInfo item in _propertyDependencies.GetOrAdd(propertyName, key => _targetType
                .GetProperties()
                .Select(property => new { property, attribs = Attribute.GetCustomAttributes(property, typeof(IsDependentOnAttribute), true) })
                .Where(z => z.attribs != null && z.attribs.Length > 0)
                .Select(z => new { z.property, attribs = z.attribs.Cast<IsDependentOnAttribute>() })
                .Where(z => z.attribs.Any(attrib => attrib.PropertyName == propertyName))
                .Select(z => z.property)
                .ToArray()))
            {
                // Recursion carries indirect dependencies: if C depends on B and B on A, changing
                // A raises A, B, then C.
                this.RaisePropertyChangedUsingDependencies(item.Name);
            }
        }

        private ConcurrentDictionary<string, PropertyInfo[]> GetPropertyDependencies()
        {
            if (t_typeMap == null)
            {
                t_typeMap = new System.Collections.Generic.Dictionary<System.Type, ConcurrentDictionary<string, PropertyInfo[]>>();
            }
            ConcurrentDictionary<string, PropertyInfo[]> dependencies;
            // Instances of the same type on the same thread share one dependency dictionary.
            if (!t_typeMap.TryGetValue(_targetType, out dependencies))
            {
                dependencies = new ConcurrentDictionary<string, PropertyInfo[]>();
                t_typeMap[_targetType] = dependencies;
            }
            return dependencies;
        }
    }
}
