/*
 * Collects a host name and a TCP port in a modal window, defaulting to "localhost" and 9000. Once
 * the window has loaded, every edit to the port text is parsed and range-checked: an invalid entry
 * disables OK and shows the error text, and a valid one re-enables OK. Clicking OK closes the
 * dialog with a true result only when the host name passes the IsVisible extension check.
 */
using System.Windows;
using System.Windows.Controls;
using Lanrotor.Common.Extensions;

namespace EmberPlusView.Dialogs
{
    /// <summary>
    /// EndPointDialog.xaml に対するインタラクション ロジック
    /// </summary>
    public partial class EndPointDialog : Window
    {
        /// <summary>
        /// Backs HostName so it can take part in WPF binding; "localhost" is the value the property
        /// has until it is set.
        /// </summary>
        public static readonly DependencyProperty HostNameProperty = DependencyProperty.Register(
            nameof(HostName),
            typeof(string),
            typeof(EndPointDialog),
            new FrameworkPropertyMetadata(
                "localhost"
                )
            );

        /// <summary>
        /// Backs Port; the default of 9000 applies until something sets the property.
        /// </summary>
        public static readonly DependencyProperty PortProperty = DependencyProperty.Register(
            nameof(Port),
            typeof(int),
            typeof(EndPointDialog),
            new FrameworkPropertyMetadata(
                9000
                )
            );


        public EndPointDialog()
        {
            this.InitializeComponent();
            // Setup that touches the named text boxes is deferred to Loaded, once the window's
            // content is ready for focus and selection.
            this.Loaded += this.OnLoaded;
        }

        public string HostName
        {
            get { return (string)this.GetValue( HostNameProperty); }
            set { this.SetValue( HostNameProperty, value); }
        }

        public int Port
        {
            get { return (int)this.GetValue( PortProperty); }
            set { this.SetValue( PortProperty, value); }
        }

        private void OnLoaded( object sender, RoutedEventArgs e)
        {
            // The port handler is attached only here, so text changes before loading never run
            // validation or toggle the OK button.
            this.portTextBox.TextChanged += this.PortTextBox_TextChanged;
            // Selecting the host text before focusing it lets the first keystroke replace the
            // whole value.
            this.hostNameTextBox.SelectAll();
            this.hostNameTextBox.Focus();
        }

        /// <summary>
        /// Keeps the OK button in step with the port text: for "70000" it is disabled and the range
        /// message is shown, and for "8080" it is re-enabled and the message is hidden.
        /// </summary>
        private void PortTextBox_TextChanged( object sender, TextChangedEventArgs e)
        {
            ValidationResult result = this.ValidatePort( this.portTextBox.Text);
            if ( result.IsValid)
            {
                this.okButton.IsEnabled = true;
                if ( this.portValidationTextBlock != null)
                    this.portValidationTextBlock.Visibility = Visibility.Hidden;
            }
            else
            {
                this.okButton.IsEnabled = false;
                this.portValidationTextBlock.Text = result.ErrorContent.ToString();
                this.portValidationTextBlock.Visibility = Visibility.Visible;
            }
        }

        private void OkButton_Click( object sender, RoutedEventArgs e)
        {
            // The dialog stays open with no result unless the extension reports the host name as
            // visible.
            if ( this.HostName.IsVisible())
            {
                this.DialogResult = true;
            }
        }

        private void CancelButton_Click( object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Parses the text first and then checks the inclusive range 0 to 65535, so "abc" gets the
        /// not-a-number message while "-1" gets the range message.
        /// </summary>
        private ValidationResult ValidatePort( string portString)
        {
            int port;
            if ( int.TryParse( portString, out port))
            {
                if ((port >= 0)&&(port <= 65535))
                {
                    return new ValidationResult( true, null);
                }
                else
                {
                    return new ValidationResult( false, "The port number must be within 0 and 65535.");
                }
            }
            else
            {
                return new ValidationResult( false, "The given value is not a valid port number.");
            }
        }

        /// <summary>
        /// Selects the whole host name whenever this handler runs, so typing overwrites it.
        /// </summary>
        private void OnFocus_TextBox_HostName( object sender, RoutedEventArgs e)
        {
            if (this.hostNameTextBox != null)
            {
                this.hostNameTextBox.SelectAll();
            }
        }

        private void OnFocus_TextBox_Port( object sender, RoutedEventArgs e)
        {
            if ( this.portTextBox != null)
            {
                this.portTextBox.SelectAll();
            }
        }
    }
}
