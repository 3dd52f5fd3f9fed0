/*
 * Builds an editable list of argument items from element properties, optionally pre-filled from
 * cached strings, and returns their values as a Variant array. Changing the Arguments collection
 * moves the PropertyChanged subscriptions from the old items to the new ones. After that, every
 * edit to an item's ValueAsString and every click on the optional-arguments box re-runs
 * SetButtonState. SetButtonState disables OK while any item reports an invalid value. When
 * optional arguments are allowed, it also requires that filled values form an unbroken prefix, so
 * dropping the empty trailing ones keeps each value in its position.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EmberPlusView.Model;
using Lanrotor.Common.Types;

namespace EmberPlusView.Dialogs
{
    /// <summary>
    /// InvokeDialog.xaml に対するインタラクション ロジック
    /// </summary>
    public partial class InvokeDialog : Window
    {
        /// <summary>
        /// Read-only outside the class; its change callback moves handlers from the old items to
        /// the new ones and, when new items exist, refreshes the OK button right away.
        /// </summary>
        private static readonly DependencyPropertyKey ArgumentsPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Arguments),
            typeof(IEnumerable<ArgumentItem>),
            typeof(InvokeDialog),
            new FrameworkPropertyMetadata(
                null,
                ( obj, e) =>
                {
                    var this_ = (InvokeDialog) obj;
                    var oldItems = e.OldValue as IEnumerable<ArgumentItem>;
                    var newItems = e.NewValue as IEnumerable<ArgumentItem>;

                    if ( oldItems != null)
                    {
                        foreach ( var item in oldItems)
                        {
                            item.PropertyChanged -= this_.ArgumentItem_PropertyChanged;
                        }
                    }

                    if ( newItems != null)
                    {
                        foreach ( var item in newItems)
                        {
                            item.PropertyChanged += this_.ArgumentItem_PropertyChanged;
                        }

                        this_.SetButtonState();
                    }
                }
                )
            );

        public static readonly DependencyProperty ArgumentsProperty = ArgumentsPropertyKey.DependencyProperty;

        public InvokeDialog( IEnumerable<ElementProperty> arguments, string[] cachedValues)
        {
            this.InitializeComponent();
            // Cached strings are copied by index only when there are no more of them than
            // arguments. With 3 arguments and 2 cached values, the first two are filled; with 4
            // cached values, none are.
            var argumentItems = arguments.Select( argument => new ArgumentItem( argument)).ToArray();
            if ( cachedValues.Length <= argumentItems.Length)
            {
                for ( int i = 0; i < cachedValues.Length; ++i)
                {
                    argumentItems[i].ValueAsString = cachedValues[i];
                }
            }

            // Assigned after InitializeComponent, so the change callback can subscribe to the
            // items and set the button state on controls that already exist. The earlier cache
            // copies happen before subscription and raise nothing here.
            this.Arguments = new ObservableCollection<ArgumentItem>( argumentItems);
        }

        public IEnumerable<ArgumentItem> Arguments
        {
            get { return (IEnumerable<ArgumentItem>) this.GetValue( ArgumentsProperty); }
            private set { this.SetValue( ArgumentsPropertyKey, value); }
        }

        /// <summary>
        /// Without optional arguments, returns one value per argument, and an empty argument is
        /// converted with the true flag. With optional arguments, it returns only the filled
        /// values; the order check keeps those values at their original positions.
        /// </summary>
        public Variant[] GetArgumentValues() 
        {
            if ( this.OptionalArgumentsAllowed == false)
            {
                var list = new List<Variant>();
                foreach ( var argument in this.ArgumentsAsArray)
                {
                    if ( argument.HasValue)
                        list.Add( argument.AsVariant());
                    else
                        list.Add( argument.AsVariant( true));
                }

                return list.ToArray();
            }
            else
            {
                return this.ArgumentsAsArray.Where( argument => argument.HasValue).Select( argument => argument.AsVariant())
                    .ToArray();
            }
        }

        private ArgumentItem[] ArgumentsAsArray
            => this.Arguments?.ToArray() ?? new ArgumentItem[0] {};

        /// <summary>
        /// An indeterminate (null) checkbox counts as not allowing optional arguments.
        /// </summary>
        private bool OptionalArgumentsAllowed =>  this.optionalArgumentsCheckBox.IsChecked ?? false;



        private void OptionalArgumentsCheckBox_Click( object sender, RoutedEventArgs e)
        {
            this.SetButtonState();
        }

        private void OkButton_Click( object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void ArgumentItem_PropertyChanged( object sender, PropertyChangedEventArgs e)
        {
            if ( e.PropertyName == nameof(ArgumentItem.ValueAsString))
            {
                this.SetButtonState();
            }
        }

        private void SetButtonState()
        {
            // Items with no validation result are skipped; any single failing item is enough to
            // block OK.
            bool invalidArgumentFound = this.ArgumentsAsArray
                .Where( argument => argument.IsValueValid != null)
                .Any( argument => argument.IsValueValid.IsValid == false);

            if ( this.OptionalArgumentsAllowed)
            {
                bool validArgumentsOrder = this.ValidateArgumentItemsOrder();
                this.okButton.IsEnabled = (invalidArgumentFound == false) && validArgumentsOrder;
                // The order warning appears only in optional mode when a filled value follows an
                // empty one.
                this.optionalArgumentsWarningTextBlock.Visibility = validArgumentsOrder
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            }
            else
            {
                this.okButton.IsEnabled = !invalidArgumentFound;
                this.optionalArgumentsWarningTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Walks the items remembering whether the previous one had a value. [set, set, empty]
        /// passes, while [set, empty, set] fails at the third item. An empty list passes.
        /// </summary>
        private bool ValidateArgumentItemsOrder()
        {
            var items = this.ArgumentsAsArray;
            if ( items.Length > 0)
            {
                bool lastValue = items[0].HasValue;
                for ( int i = 1; i < items.Length; ++i)
                {
                    var current = items[i];
                    if ( lastValue == false && current.HasValue)
                        return false;

                    lastValue = current.HasValue;
                }
            }

            return true;
        }
    }
}
