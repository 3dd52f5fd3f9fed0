using System.ComponentModel;

namespace Lanrotor.Common.Aop.ComponentModel;

public abstract class NotifyPropertyChangedBase : INotifyPropertyChangedWithDependencies
{
    private readonly NotifyPropertyChangedImpl _notifyImpl;

    public NotifyPropertyChangedBase()
    {
        // The helper is bound to this instance, so its dependency map is keyed by the runtime
        // derived type, not this base.
        _notifyImpl = new NotifyPropertyChangedImpl(this);
    }

    /// <summary>Raises the <see cref="E:PropertyChanged"></see> event using the specified property name, as well as any properties that are dependent upon the given property.</summary>
    /// <param name="propertyName">Name of the property.</param>
    protected void OnPropertyChanged(string propertyName)
    {
        // Announces the property first, then every property that depends on it, recursively.
        this._notifyImpl.RaisePropertyChangedUsingDependencies(propertyName);
    }

    /// <summary>Raises the <see cref="E:PropertyChanged"></see> event using the specified property name, without raising any additional events for dependent properties.</summary>
    /// <param name="propertyName">Name of the property.</param>
    protected void OnPropertyChangedWithoutDependencies(string propertyName)
    {
        // Announces only the given property, with no dependency lookup.
        this.RaisePropertyChanged(propertyName);
    }

    /// <summary>Derived classes must implement this method such that the <see cref="PropertyChanged" /> event is raised when this method is called.</summary>
    /// <param name="propertyName">Name of the property.</param>
    protected abstract void RaisePropertyChanged(string propertyName);

    protected abstract void AddPropertyChangedEventHandler(PropertyChangedEventHandler handler);

    protected abstract void RemovePropertyChangedEventHandler(PropertyChangedEventHandler handler);

    /// <summary>Occurs when a property value changes.</summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
        // Custom accessors let each subclass choose where handlers are stored.
        add
        {
            this.AddPropertyChangedEventHandler(value);
        }
        remove
        {
            this.RemovePropertyChangedEventHandler(value);
        }
    }

    /// <summary>
    /// Explicit implementation exposes the protected raise to the helper without making it public
    /// on the class.
    /// </summary>
    void INotifyPropertyChangedWithDependencies.RaisePropertyChanged(string propertyName)
    {
        this.RaisePropertyChanged(propertyName);
    }
}
