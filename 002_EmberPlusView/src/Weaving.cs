// The models' [NotifyPropertyChanged] auto-properties get their notifications from the
// PropertyChanged.Fody weaver, which calls each class's OnPropertyChanged (so IsDependentOn still
// applies); a [NotifyOff] property is the weaver's DoNotNotify and stays silent.
global using NotifyOffAttribute = PropertyChanged.DoNotNotifyAttribute;
