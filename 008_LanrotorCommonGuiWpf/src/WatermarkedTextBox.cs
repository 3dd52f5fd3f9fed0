using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Lanrotor.Common.Gui.Wpf.Extensions;

namespace Lanrotor.Common.Gui.Wpf
{
    /// <summary>
    /// Implements a text box with watermark text displayed when there is no text and keyboard focus.
    /// </summary>
    [TemplatePart(Name = "PART_Watermark", Type = typeof(TextBlock))]
    public class WatermarkedTextBox : TextBox
    {
        /// <summary>
        /// Defaults to null, which hides nothing by itself; the watermark is simply empty text
        /// until a value is set.
        /// </summary>
        public static readonly DependencyProperty         WatermarkProperty = DependencyProperty.Register( "Watermark", typeof(string), typeof(WatermarkedTextBox), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty WatermarkForegroundProperty = DependencyProperty.Register( "WatermarkForeground", typeof(Brush), typeof(WatermarkedTextBox), new FrameworkPropertyMetadata(SystemColors.GrayTextBrush));
        /// <summary>
        /// The 8pt default is converted to dips once, when the type is initialized, so an
        /// unparseable string here would fail type initialization of the whole control.
        /// </summary>
        public static readonly DependencyProperty  WatermarkFontSizeProperty = DependencyProperty.Register( "WatermarkFontSize", typeof(double), typeof(WatermarkedTextBox), new FrameworkPropertyMetadata(Lanrotor.Common.Gui.Wpf.FontSize.Parse("8pt").Value));

        private TextBlock _watermark;

        /// <summary>
        /// Initializes the <see cref="WatermarkedTextBox"/> class.
        /// </summary>
        static WatermarkedTextBox()
        {
            // Without this override the control keeps the plain TextBox style and no template
            // supplies PART_Watermark, so the watermark never appears.
            DefaultStyleKeyProperty.OverrideMetadata( typeof(WatermarkedTextBox), new FrameworkPropertyMetadata(typeof(WatermarkedTextBox)) );
        }

        /// <summary>
        /// Gets or sets the watermark text.
        /// </summary>
        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        /// <summary>
        /// Gets or sets the watermark foreground property.
        /// </summary>
        public Brush WatermarkForeground
        {
            get { return (Brush)GetValue(WatermarkForegroundProperty); }
            set { SetValue(WatermarkForegroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the size of the watermark font in dips.
        /// </summary>
        public double WatermarkFontSize
        {
            get { return (double)GetValue(WatermarkFontSizeProperty); }
            set { SetValue(WatermarkFontSizeProperty, value); }
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>.
        /// In simplest terms, this means the method is called just before a UI element displays in an application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The base call must run first so that GetTemplateChild below sees the newly applied
            // template.
            base.OnApplyTemplate();

            AttachVisualTree();
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.Controls.Control.GotKeyboardFocus"/> event occurs.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);

            UpdateWatermark();
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.Controls.Control.LostKeyboardFocus"/> event occurs.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            UpdateWatermark();
        }

        /// <summary>
        /// Called when the TextChanged event occurs.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            UpdateWatermark();
        }

        private void AttachVisualTree()
        {
            // A template can be reapplied; bindings on the previous part are cleared before the
            // field is replaced by the new part.
            DetachVisualTree();

            // A template without a TextBlock named PART_Watermark is allowed; every later step
            // checks for null and the control then behaves as a plain text box.
            _watermark = GetTemplateChild("PART_Watermark") as TextBlock;
            if (_watermark != null)
            {
                // Binding by property name through the templated parent keeps the watermark in
                // step with later changes to these properties, which a one-time copy would miss.
                _watermark.SetTemplateBinding(TextBlock.TextProperty,         WatermarkProperty.Name);
                _watermark.SetTemplateBinding(TextBlock.ForegroundProperty,   WatermarkForegroundProperty.Name);
                _watermark.SetTemplateBinding(TextBlock.FontSizeProperty,    WatermarkFontSizeProperty.Name);
            }

            // Sets the initial visibility, since text or focus may already exist before the
            // template is applied.
            UpdateWatermark();
        }

        private void DetachVisualTree()
        {
            if (_watermark != null)
            {
                _watermark.ClearBinding(TextBlock.TextProperty);
                _watermark.ClearBinding(TextBlock.ForegroundProperty);
                _watermark.ClearBinding(TextBlock.FontSizeProperty);
            }
        }

        /// <summary>
        /// Visible only while the text is null or empty and the box lacks keyboard focus. Hidden
        /// rather than Collapsed keeps the part's layout space.
        /// </summary>
        private void UpdateWatermark()
        {
            if (_watermark != null)
                _watermark.Visibility = ((!string.IsNullOrEmpty(this.Text)) || IsKeyboardFocused) ? Visibility.Hidden
                                                                                                  : Visibility.Visible;
        }
    }
}
