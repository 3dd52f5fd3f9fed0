/*
 * Picks the template for an ArgumentItem by its variant type. Int32, Int64, Single and Double
 * share a number template, and Bool has its own template. Every other type uses the string
 * template. Templates are looked up by key in the base class's Dictionary, which the base
 * constructor ties to ArgumentTemplates.xaml.
 */
using System.Windows;
using System.Windows.Controls;
using EmberPlusView.Model;

namespace EmberPlusView.Controls
{
    /// <summary>
    /// Dismisses the normal differences between Ember+ types. 
    /// We need to concentrate on the actual data we want to draw, 
    /// so we only need a few generic templates.
    /// </summary>
    public sealed class ArgumentTemplateSelector : DataTemplateSelector
    {
        #region Constructors

        public ArgumentTemplateSelector()
            : base("ArgumentTemplates.xaml")
        {
        }

        #endregion

        #region Overrides

        public override DataTemplate SelectTemplate(object content)
        {
            var argument = content as ArgumentItem;
            // Content that is not an ArgumentItem, including null, gets no template.
            if (argument == null)
                return null;

            switch (argument.Type)
            {
                case Lanrotor.Common.Types.VariantType.Int32:
                case Lanrotor.Common.Types.VariantType.Int64:
                case Lanrotor.Common.Types.VariantType.Single:
                case Lanrotor.Common.Types.VariantType.Double:
                    // The `as` cast returns null if the entry under this key is not a
                    // DataTemplate.
                    return Dictionary["NumberArgumentTemplate"] as DataTemplate;

                case Lanrotor.Common.Types.VariantType.Bool:
                    return Dictionary["BooleanArgumentTemplate"] as DataTemplate;

                case Lanrotor.Common.Types.VariantType.String:
                case Lanrotor.Common.Types.VariantType.Octets:
                case Lanrotor.Common.Types.VariantType.Void:
                // The default label sits in the same group, so any VariantType not listed above
                // also falls back to the string template.
                default:
                    return Dictionary["StringArgumentTemplate"] as DataTemplate;
            }
        }

        #endregion
    }
}
