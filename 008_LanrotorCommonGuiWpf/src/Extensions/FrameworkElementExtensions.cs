using System.Windows;
using System.Windows.Data;

namespace Lanrotor.Common.Gui.Wpf.Extensions
{
    /// <summary>
    /// Contains WPF specific extensions for the <see cref="FrameworkElement"/> type.
    /// </summary>
    public static class FrameworkElementExtensions
    {
        /// <summary>
        /// Creates a new binding that exposes the specified property on the templated parent of this element.
        /// </summary>
        /// <param name="element">A valid element.</param>
        /// <param name="dp">The binding target property.</param>
        /// <param name="path">The binding source path.</param>
        public static void SetTemplateBinding(this FrameworkElement element, DependencyProperty dp, string path)
        {
            // TemplatedParent resolves only when the element was created by a control template; on
            // other elements the binding finds no source and the target keeps its default.
            Binding binding = new Binding( path ) { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent ) };
            // Replaces any binding or local value already set on the target property.
            element.SetBinding(dp, binding);
        }

        /// <summary>
        /// Creates a new binding that exposes the specified property on this element.
        /// </summary>
        /// <param name="element">A valid element.</param>
        /// <param name="dp">The binding target property.</param>
        /// <param name="path">The binding source path.</param>
        public static void SetSelfBinding(this FrameworkElement element, DependencyProperty dp, string path)
        {
            // The source is the element itself, so the path names another property of the same
            // element.
            Binding binding = new Binding(path) { RelativeSource = new RelativeSource(RelativeSourceMode.Self) };
            element.SetBinding(dp, binding);
        }

        /// <summary>
        /// Removes the binding on the target property.
        /// </summary>
        /// <param name="element">A valid element.</param>
        /// <param name="dp">The binding target property.</param>
        public static void ClearBinding(this FrameworkElement element, DependencyProperty dp)
        {
            // Clearing restores the property's non-bound value; it is a no-op when no binding is
            // set.
            BindingOperations.ClearBinding(element, dp);
        }
    }
}
