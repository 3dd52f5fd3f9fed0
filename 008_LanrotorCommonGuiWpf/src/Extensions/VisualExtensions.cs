using System.Windows;
using System.Windows.Media;

using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Gui.Wpf.Extensions
{
    /// <summary>
    /// Provides visual object (<see cref="System.Windows.Media.Visual"/>) extension methods extending the functionality 
    /// offered and exposed by <see cref="System.Windows.Media.VisualTreeHelper"/>.
    /// </summary>
    public static class VisualExtensions
    {
        /// <summary>
        /// Searches for an <see cref="System.Windows.Media.Visual"/> (element) that has the correct Name and Type from the given <paramref name="obj"/>.
        /// </summary>
        /// <typeparam name="TChild">A type that inherits from <see cref="FrameworkElement"/> to match.</typeparam>
        /// <param name="obj">The origin from where the search starts.  This parameter must not be <em>null</em>.</param>
        /// <param name="name">The qualified name of the target.</param>
        /// <returns><em>null</em> when no matching element is found or an object of <typeparamref name="TChild"/>.</returns>
        public static TChild FindVisualChild<TChild>(this Visual obj, string name)
            where TChild : FrameworkElement
        {
            // Depth-first search in child order: each child is tested, then its subtree is
            // searched, before moving to the next sibling.
            int count = VisualTreeHelper.GetChildrenCount(obj);

            for (int i = 0; i < count; i++)
            {
                Visual child = VisualTreeHelper.GetChild(obj, i) as Visual;

                if (child != null)
                {
                    TChild tchild = child as TChild;
                    if (tchild != null)
                    {
                        // A null name matches the first element of the right type found, whatever
                        // its name.
                        if ((tchild.Name == name) || (name == null))
                            return tchild;
                    }
                }

                // Non-Visual children such as Visual3D are skipped along with their subtrees.
                TChild temp = child != null ? FindVisualChild<TChild>(child, name) : null;
                if (temp != null)
                    return temp;
            }

            return default(TChild);
        }
        /// <summary>
        /// Gets the visual parent element.
        /// </summary>
        /// <typeparam name="T">Any class that inherits of <see cref="Visual"/>.</typeparam>
        /// <param name="obj">The object.</param>
        public static T FindVisualParent<T>(this Visual obj)
            where T : Visual
        {
            // The start object itself is tested first, so a visual that is already a T is returned
            // unchanged.
            while (obj != null)
            {
                T parent = obj as T;
                if (parent != null)
                    return parent;

                // Walks only the visual tree; the walk ends with null at the root or at a parent
                // that is not a Visual.
                obj = VisualTreeHelper.GetParent(obj) as Visual;
            }

            return default(T);
        }

        /// <summary>
        /// Gets the parent window for a given visual.
        /// </summary>
        /// <param name="visual">A valid visual element.</param>
        /// <returns><em>null</em> or the <see cref="Window"/> enclosing the visual.</returns>
        public static Window GetParentWindow(this Visual visual)
        {
            Contract.ArgumentNotNull(visual, "visual");
            // Returns null while the visual is not connected to a presentation source, for example
            // before it is shown.
            PresentationSource contentSource = PresentationSource.FromVisual(visual);
            if (contentSource == null)
                return null;

            // The root may be something other than a Window, such as a popup root or a hosted
            // element, in which case the result is null.
            return contentSource.RootVisual as Window;
        }
    }
}
