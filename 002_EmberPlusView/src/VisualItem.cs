using System.Collections.Generic;
using Lanrotor.Common.Aop.ComponentModel;

namespace EmberPlusView
{
    /// <summary>
    /// An item of the tree view: an endpoint or an element. The tree binds its expansion and
    /// selection to IsExpanded and IsSelected and shows the items of SubItems as its children.
    /// </summary>
    [NotifyPropertyChanged]
    internal abstract class VisualItem : NotifyPropertyChanged
    {
        public bool IsExpanded { get; set; }

        public bool IsSelected { get; set; }

        public IEnumerable<VisualItem> Items => SubItems;

        protected abstract IEnumerable<VisualItem> SubItems { get; }
    }
}
