/*
 * Extends INotifyPropertyChanged so helpers can raise the event by property name.
 */
using System.ComponentModel;

namespace Lanrotor.Common.Aop.ComponentModel;

public interface INotifyPropertyChangedWithDependencies : INotifyPropertyChanged
{
    void RaisePropertyChanged(string propertyName);
}
