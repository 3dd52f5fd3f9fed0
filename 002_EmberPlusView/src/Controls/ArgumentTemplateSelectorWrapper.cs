/*
 * Adapts WPF's DataTemplateSelector hook to an ArgumentTemplateSelector, handing each item to it
 * and ignoring the container object WPF passes in.
 */
using System.Windows;
using System.Windows.Controls;

namespace EmberPlusView.Controls
{
    public sealed class ArgumentTemplateSelectorWrapper : System.Windows.Controls.DataTemplateSelector
    {
        private readonly ArgumentTemplateSelector _selector = new ArgumentTemplateSelector();

        public override DataTemplate SelectTemplate(object item, DependencyObject obj)
        {
            return _selector.SelectTemplate(item);
        }
    }
}
