/*
 * Stores handlers in a private event, so the base class's PropertyChanged accessors and
 * RaisePropertyChanged share one delegate list.
 */
using System.ComponentModel;

namespace Lanrotor.Common.Aop.ComponentModel;

public class NotifyPropertyChanged : NotifyPropertyChangedBase
{
    private event PropertyChangedEventHandler InternalPropertyChanged;

    /// <summary>
    /// Sends this as sender; with no subscribers the null check makes raising a no-op.
    /// </summary>
    protected override void RaisePropertyChanged(string propertyName)
    {
        this.InternalPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected sealed override void AddPropertyChangedEventHandler(PropertyChangedEventHandler handler)
    {
        this.InternalPropertyChanged += handler;
    }

    protected sealed override void RemovePropertyChangedEventHandler(PropertyChangedEventHandler handler)
    {
        this.InternalPropertyChanged -= handler;
    }
}
