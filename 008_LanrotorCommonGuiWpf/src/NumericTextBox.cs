/*
 * A numeric TextBox whose Value is clamped to Minimum..Maximum and is changed by typing, by arrow
 * and page keys, or by dragging across the box while it is unfocused. Each Value change runs
 * ReflectValue to rewrite Text through ValueConverter or FormatString, then raises ValueChanged
 * unless that event is suspended; InboundValue sets Value with the event suppressed. Typed text
 * reaches Value only when focus is lost, through CommitValue. The _commitValue and _reflectValue
 * flags are cleared while the opposite path writes, so the two do not feed each other.
 */
using Lanrotor.Common.Interop;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;

namespace Lanrotor.Common.Gui.Wpf
{
    /// <summary>
    /// PART_ValueVisualizer is optional; when the template supplies it, its Width is bound so it
    /// shows where Value lies in the range.
    /// </summary>
    [DefaultEvent("ValueChanged")]
    [TemplatePart(Name = "PART_ValueVisualizer", Type = typeof(FrameworkElement))]
    public class NumericTextBox : TextBox
    {
        /// <summary>
        /// Raising Minimum above the current Value moves Value up to it; lowering it leaves Value
        /// alone. The default double.MinValue leaves the lower end practically open.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(NumericTextBox), new UIPropertyMetadata(double.MinValue, MinimumPropertyChanged));
        /// <summary>
        /// Lowering Maximum below the current Value moves Value down to it; raising it leaves Value
        /// alone.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(NumericTextBox), new UIPropertyMetadata(double.MaxValue, MaximumPropertyChanged));

        /// <summary>
        /// Coerced into [Minimum, Maximum]; with Minimum 0 and Maximum 10, setting 12 stores 10.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(NumericTextBox), new UIPropertyMetadata(0d, ValuePropertyChanged, CoerceValueProperty));
        /// <summary>
        /// Second setter for Value, clamped the same way, whose changes move Value without raising
        /// ValueChanged.
        /// </summary>
        public static readonly DependencyProperty InboundValueProperty = DependencyProperty.Register(nameof(InboundValue), typeof(double), typeof(NumericTextBox), new FrameworkPropertyMetadata(0d, InboundValuePropertyChanged, CoerceInboundValueProperty));

        /// <summary>
        /// Step for one drag unit and for PageUp/PageDown; Up/Down use the smaller of it and 1.
        /// </summary>
        public static readonly DependencyProperty DragChangeProperty = DependencyProperty.Register(nameof(DragChange), typeof(double), typeof(NumericTextBox), new UIPropertyMetadata(1d));
        /// <summary>
        /// Must lie in 0..1, otherwise setting it throws; higher values shrink the pointer distance
        /// per drag step (see OnPreviewMouseMove).
        /// </summary>
        public static readonly DependencyProperty DragSpeedProperty = DependencyProperty.Register(nameof(DragSpeed), typeof(double), typeof(NumericTextBox), new UIPropertyMetadata(0.8d), ValidateDragSpeedProperty);

        /// <summary>
        /// Composite format applied with Value as {0} when no converter yields a string; null or
        /// empty falls back to Value.ToString().
        /// </summary>
        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(nameof(FormatString), typeof(string), typeof(NumericTextBox), new UIPropertyMetadata("{0}", FormatStringChanged));
        /// <summary>
        /// Distance in device-independent units the pointer must travel from the press point before
        /// a press turns into a drag.
        /// </summary>
        public static readonly DependencyProperty DragDetectionDistanceProperty = DependencyProperty.Register(nameof(DragDetectionDistance), typeof(double), typeof(NumericTextBox), new UIPropertyMetadata(8d));
        public static readonly DependencyProperty ValueConverterProperty = DependencyProperty.Register(nameof(ValueConverter), typeof(IValueConverter), typeof(NumericTextBox), new UIPropertyMetadata(null));
        public static readonly DependencyProperty ValueConverterParameterProperty = DependencyProperty.Register(nameof(ValueConverterParameter), typeof(object), typeof(NumericTextBox), new UIPropertyMetadata(null));
        /// <summary>
        /// When true and a ValueConverter is set, the converted text stays while editing and is
        /// parsed back with ConvertBack; otherwise the raw number is shown for editing and parsed
        /// with double.TryParse.
        /// </summary>
        public static readonly DependencyProperty IsValueConverterBidirectionalProperty = DependencyProperty.Register(nameof(IsValueConverterBidirectional), typeof(bool), typeof(NumericTextBox), new FrameworkPropertyMetadata(true));
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(NumericTextBox));
        /// <summary>
        /// Decides only whether Return is marked handled after it moves focus on.
        /// </summary>
        public static readonly DependencyProperty WantsReturnProperty = DependencyProperty.Register(nameof(WantsReturn), typeof(bool), typeof(NumericTextBox), new FrameworkPropertyMetadata(false));

        private bool _isDragging;
        /// <summary>
        /// Pointer distance per drag unit, fixed when a drag starts.
        /// </summary>
        private double _dragStep;
        /// <summary>
        /// Point at which the last drag unit was applied; small moves add up against it until they
        /// round to a whole step.
        /// </summary>
        private Point _previousDragPoint;
        /// <summary>
        /// Cleared while code writes Text, so a CommitValue running during that write returns
        /// without parsing.
        /// </summary>
        private bool _commitValue = true;
        /// <summary>
        /// Cleared while CommitValue sets Value, so the change callback does not rewrite Text in
        /// the middle of the commit.
        /// </summary>
        private bool _reflectValue = true;
        /// <summary>
        /// Non-null only between a press on an unfocused box and its release; marks that this box
        /// owns the gesture.
        /// </summary>
        private Point? _mouseDownPoint;

        static NumericTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericTextBox), new FrameworkPropertyMetadata(typeof(NumericTextBox)));
        }

        public double Minimum
        {
            get
            {
                return (double)GetValue(MinimumProperty);
            }

            set
            {
                SetValue(MinimumProperty, value);
            }
        }

        public double Maximum
        {
            get
            {
                return (double)GetValue(MaximumProperty);
            }

            set
            {
                SetValue(MaximumProperty, value);
            }
        }

        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }

            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public double InboundValue
        {
            get
            {
                return (double)GetValue(InboundValueProperty);
            }

            set
            {
                SetValue(InboundValueProperty, value);
            }
        }

        public double DragChange
        {
            get
            {
                return (double)GetValue(DragChangeProperty);
            }

            set
            {
                SetValue(DragChangeProperty, value);
            }
        }

        public double DragSpeed
        {
            get
            {
                return (double)GetValue(DragSpeedProperty);
            }

            set
            {
                SetValue(DragSpeedProperty, value);
            }
        }

        public string FormatString
        {
            get
            {
                return (string)GetValue(FormatStringProperty);
            }

            set
            {
                SetValue(FormatStringProperty, value);
            }
        }

        public double DragDetectionDistance
        {
            get
            {
                return (double)GetValue(DragDetectionDistanceProperty);
            }

            set
            {
                SetValue(DragDetectionDistanceProperty, value);
            }
        }

        public IValueConverter ValueConverter
        {
            get
            {
                return (IValueConverter)GetValue(ValueConverterProperty);
            }

            set
            {
                SetValue(ValueConverterProperty, value);
            }
        }

        public object ValueConverterParameter
        {
            get
            {
                return GetValue(ValueConverterParameterProperty);
            }

            set
            {
                SetValue(ValueConverterParameterProperty, value);
            }
        }

        public bool IsValueConverterBidirectional
        {
            get
            {
                return (bool)GetValue(IsValueConverterBidirectionalProperty);
            }

            set
            {
                SetValue(IsValueConverterBidirectionalProperty, value);
            }
        }

        public bool WantsReturn
        {
            get
            {
                return (bool)GetValue(WantsReturnProperty);
            }

            set
            {
                SetValue(WantsReturnProperty, value);
            }
        }

        /// <summary>
        /// A plain flag, not a count: one ResumeValueChanged ends any number of SuspendValueChanged
        /// calls.
        /// </summary>
        public bool IsValueChangedSuspended { get; private set; }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged
        {
            add
            {
                AddHandler(ValueChangedEvent, value);
            }

            remove
            {
                RemoveHandler(ValueChangedEvent, value);
            }
        }

        public void SuspendValueChanged()
        {
            IsValueChangedSuspended = true;
        }

        /// <summary>
        /// With raiseNow the event reports the current Value as both old and new, since values
        /// passed through while suspended are not kept.
        /// </summary>
        public void ResumeValueChanged(bool raiseNow)
        {
            IsValueChangedSuspended = false;
            if (raiseNow)
            {
                RaiseValueChangedEvent(Value, Value);
            }
        }

        private static void MinimumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var numbericTextBox = (NumericTextBox)obj;
            var newMinimum = (double)e.NewValue;
            if (numbericTextBox.Value < newMinimum)
            {
                // Assigning Value here re-runs its coercion and change callback, so Text and
                // ValueChanged follow.
                numbericTextBox.Value = newMinimum;
            }
        }

        private static void MaximumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var numbericTextBox = (NumericTextBox)obj;
            var newMaximum = (double)e.NewValue;
            if (numbericTextBox.Value > newMaximum)
            {
                numbericTextBox.Value = newMaximum;
            }
        }

        private static void ValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var numbericTextBox = (NumericTextBox)obj;
            // Text is rewritten before handlers run, so ValueChanged listeners already see the new
            // display.
            numbericTextBox.ReflectValue();
            numbericTextBox.RaiseValueChangedEvent(newValue: (double)e.NewValue, oldValue: (double)e.OldValue);
        }

        private static object CoerceValueProperty(DependencyObject obj, object value)
        {
            var newValue = (double)value;
            var numbericTextBox = (NumericTextBox)obj;
            // Max is applied last, so if Minimum exceeds Maximum the result is Minimum.
            return Math.Max(numbericTextBox.Minimum, Math.Min(numbericTextBox.Maximum, newValue));
        }

        private static void InboundValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var numbericTextBox = (NumericTextBox)obj;
            // The suspend/resume pair hides only this change from ValueChanged; Text is still
            // reflected. The resume also ends a suspension that outside code started earlier.
            numbericTextBox.SuspendValueChanged();
            numbericTextBox.Value = (double)e.NewValue;
            numbericTextBox.ResumeValueChanged(false);
        }

        private static object CoerceInboundValueProperty(DependencyObject obj, object value)
        {
            var newValue = (double)value;
            var numbericTextBox = (NumericTextBox)obj;
            // Same clamp as Value's coercion and the same order, so Minimum wins when the limits
            // cross.
            newValue = Math.Min(numbericTextBox.Maximum, newValue);
            newValue = Math.Max(numbericTextBox.Minimum, newValue);
            return newValue;
        }

        private static bool ValidateDragSpeedProperty(object value)
        {
            var newValue = (double)value;
            return ((newValue >= 0) && (newValue <= 1));
        }

        private static void FormatStringChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((NumericTextBox)obj).ReflectValue();
        }

        private void RaiseValueChangedEvent(double newValue, double oldValue)
        {
            // Does nothing while IsValueChangedSuspended is set; otherwise routes old and new
            // values up the tree.
            if (!IsValueChangedSuspended)
            {
                RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, ValueChangedEvent));
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Runs on each template application, rebinding the visualizer part and refreshing
            // Text.
            AttachVisualTree();
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // Only an unfocused box starts a drag gesture; once focused, presses go to normal
            // caret and selection handling. Capture keeps move and up events arriving here if the
            // pointer leaves the box, and handling the press keeps the TextBox from acting on it.
            if (!IsFocused)
            {
                _mouseDownPoint = e.GetPosition(this);
                CaptureMouse();
                e.Handled = true;
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            var point = e.GetPosition(this);
            if (_isDragging)
            {
                var totalDragChange = point - _previousDragPoint;
                // Rightward and upward motion both increase Value, since WPF's Y grows downward.
                // With _dragStep 8, a move of dx 12 and dy -4 gives (12 + 4) / 8 = 2, so Value
                // grows by 2 × DragChange; Math.Round sends halves to the even neighbour.
                var dragChange = Math.Round((totalDragChange.X - totalDragChange.Y) / _dragStep);
                if (dragChange != 0)
                {
                    Value += dragChange * DragChange;
                    // Updated only when a step is applied, so moves under half a step accumulate
                    // across events; the remainder after a step is dropped.
                    _previousDragPoint = point;
                }
                e.Handled = true;
            }
            else
            {
                if (_mouseDownPoint != null)
                {
                    if ((point - _mouseDownPoint.Value).Length >= DragDetectionDistance)
                    {
                        _isDragging = true;
                        _previousDragPoint = point;
                        // DragSpeed 0.8 gives about (1 − 0.8) × 40 = 8 units per step, 0 gives 40,
                        // and 1 gives 0, which the floor raises to 1.
                        _dragStep = Math.Max(1, (1 - DragSpeed) * 40);
                        // Global cursor override for the length of the drag; cleared on release.
                        Mouse.OverrideCursor = Cursors.SizeAll;
                    }
                    // Moves while a press is pending are marked handled even before the threshold
                    // is reached.
                    e.Handled = true;
                }
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            // Ignores releases whose press was not taken by OnPreviewMouseLeftButtonDown.
            if (_mouseDownPoint != null)
            {
                ReleaseMouseCapture();
                if (_isDragging)
                {
                    _isDragging = false;
                    Mouse.OverrideCursor = null;
                    // Puts the pointer back where the press started, since the drag moved it
                    // across the screen.
                    SetMouseCursorPosition(_mouseDownPoint.Value, this);
                }
                else
                {
                    // A press released without dragging focuses the box, which starts text editing
                    // through OnGotKeyboardFocus.
                    Focus();
                }
                e.Handled = true;
                _mouseDownPoint = null;
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            Cursor = Cursors.IBeam;
            // Without a two-way converter, formatted text could not be parsed back by TryParse, so
            // the raw number is shown for editing; with FormatString "{0:F2} %", a Value of 12.5
            // displays as "12.50 %" but editing starts from "12.5" in the current culture's
            // notation.
            if ((ValueConverter == null) || !IsValueConverterBidirectional)
            {
                _commitValue = false;
                Text = Value.ToString();
                _commitValue = true;
            }
            SelectAll();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Commit before reflect: the typed text is parsed first, then Text is redrawn in
            // display form, which also restores the previous display when parsing failed.
            CommitValue();
            ReflectValue();
            // Drops the IBeam set on focus so the styled cursor applies again.
            ClearValue(CursorProperty);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            var isHandled = true;
            switch (e.Key)
            {
                case Key.Return:
                    // Moving focus on triggers OnLostKeyboardFocus and so commits the typed text.
                    MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    // The key is marked handled only when WantsReturn is true; otherwise it
                    // continues on to normal handling.
                    isHandled = WantsReturn;
                    break;

                case Key.Up:
                    // Fine step: DragChange 5 moves by 1, DragChange 0.1 by 0.1.
                    Value = Value + Math.Min(1, DragChange);
                    break;

                case Key.Down:
                    Value = Value - Math.Min(1, DragChange);
                    break;

                case Key.PageUp:
                    Value = Value + DragChange;
                    break;

                case Key.PageDown:
                    Value = Value - DragChange;
                    break;

                default:
                    isHandled = false;
                    break;
            }
            // Set before the base call, so the following KeyDown is treated as handled and the
            // TextBox does not also act on these keys.
            e.Handled = isHandled;
            base.OnPreviewKeyDown(e);
        }

        private void AttachVisualTree()
        {
            // The template part is optional; without it only the text is refreshed.
            var valueVisualizer = GetTemplateChild("PART_ValueVisualizer") as FrameworkElement;
            if (valueVisualizer != null)
            {
                // Value, Minimum and Maximum come from this control through TemplatedParent,
                // ActualWidth from the visualizer's nearest FrameworkElement ancestor and Margin
                // from the visualizer itself, so the bar spans the container minus its own
                // horizontal margins.
                var widthBinding = new MultiBinding
                {
                    Converter = new ValueToRelativeWidthConverter(),
                    Bindings =
                    {
                        new Binding("Value")
                        {
                            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                        },
                        new Binding("Minimum")
                        {
                            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                        },
                        new Binding("Maximum")
                        {
                            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                        },
                        new Binding("ActualWidth")
                        {
                            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(FrameworkElement), 1)
                        },
                        new Binding("Margin")
                        {
                            RelativeSource = new RelativeSource(RelativeSourceMode.Self)
                        }
                    }
                };
                valueVisualizer.SetBinding(WidthProperty, widthBinding);
            }
            ReflectValue();
        }

        private void CommitValue()
        {
            // Skipped while code itself is writing Text.
            if (_commitValue)
            {
                var newValue = double.NaN;
                var success = false;
                if ((ValueConverter != null) && IsValueConverterBidirectional)
                {
                    try
                    {
                        // Any failure, including a result that is not a boxed double, leaves
                        // success false and Value unchanged.
                        newValue = (double)ValueConverter.ConvertBack(Text, typeof(double), ValueConverterParameter, CultureInfo.CurrentUICulture);
                        success = true;
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                }
                else
                {
                    // Parses with the current culture's number format.
                    success = double.TryParse(Text, out newValue);
                }
                if (success)
                {
                    // Clamped here as well as by coercion; typing 250 with Maximum 100 stores 100.
                    newValue = Math.Max(Minimum, Math.Min(Maximum, newValue));
                    // Skips the reflect inside ValuePropertyChanged so the typed text is not
                    // reformatted mid-commit; OnLostKeyboardFocus reflects right afterwards.
                    _reflectValue = false;
                    Value = newValue;
                    _reflectValue = true;
                }
            }
        }

        private void ReflectValue()
        {
            if (_reflectValue)
            {
                string text = null;
                if (ValueConverter != null)
                {
                    // Converter output is used only when it is a non-null string; any other result
                    // falls back to FormatString.
                    text = ValueConverter.Convert(Value, typeof(string), ValueConverterParameter, CultureInfo.CurrentUICulture) as string;
                }
                if (text == null)
                {
                    if (string.IsNullOrEmpty(FormatString))
                    {
                        text = Value.ToString();
                    }
                    else
                    {
                        // For example "{0:F2}" turns 3.14159 into "3.14", using the current
                        // culture.
                        text = string.Format(FormatString, Value);
                    }
                }
                _commitValue = false;
                Text = text;
                _commitValue = true;
            }
        }

        /// <summary>
        /// Maps a point relative to the control to screen coordinates, applies the window's
        /// composition-target device transform and hands the truncated integers to the interop
        /// SetCursor call. The control must be hosted in an HwndSource window, as the cast
        /// requires.
        /// </summary>
        private static void SetMouseCursorPosition(Point position, UIElement relativeTo)
        {
            var source = (HwndSource)PresentationSource.FromVisual(relativeTo);
            position = relativeTo.PointToScreen(position);
            position = source.CompositionTarget.TransformToDevice.Transform(position);
            Lanrotor.Common.Interop.Window.SetCursor((int)position.X, (int)position.Y);
        }
    }
}
