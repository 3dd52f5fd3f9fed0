/*
 * Turns a TextBox into an in-place editor that shows NonEditableText while idle and EditableText
 * while being edited, keeping Text in step with whichever of the two matches IsEditable. Editing
 * starts when an idle box gains keyboard focus: DoEnter loads the editable text, flips IsEditable
 * and raises Enter. Editing ends through DoLeave, which is called with IsCanceled false on Return
 * and true on Escape, lost focus, a press outside the box, or unload. Leave is raised before Text
 * is restored, so handlers can still read what the user typed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Lanrotor.Common.Gui.Wpf
{
    public class InlineTextBox : TextBox
    {
        /// <summary>
        /// Switches between the two display modes; DoEnter and DoLeave set it, and the change
        /// callbacks below read it to pick which text source feeds Text.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(InlineTextBox), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Text shown while editing; a change that arrives while IsEditable is true is copied
        /// straight into Text.
        /// </summary>
        public static readonly DependencyProperty EditableTextProperty = DependencyProperty.Register("EditableText", typeof(string), typeof(InlineTextBox), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(EditableTextPropertyChanged)));
        /// <summary>
        /// Text shown while idle; a change that arrives during an edit is not shown until DoLeave
        /// copies it into Text.
        /// </summary>
        public static readonly DependencyProperty NonEditableTextProperty = DependencyProperty.Register("NonEditableText", typeof(string), typeof(InlineTextBox), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(NonEditableTextPropertyChanged)));
        public static readonly RoutedEvent EnterEvent = EventManager.RegisterRoutedEvent("Enter", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InlineTextBox));
        /// <summary>
        /// Carries LeaveRoutedEventArgs so handlers can tell an edit accepted with Return from a
        /// canceled one.
        /// </summary>
        public static readonly RoutedEvent LeaveEvent = EventManager.RegisterRoutedEvent("Leave", RoutingStrategy.Bubble, typeof(LeaveRoutedEventHandler), typeof(InlineTextBox));

        public bool IsEditable
        {
            get => (bool)GetValue(IsEditableProperty);
            set => SetValue(IsEditableProperty, value);
        }

        public string EditableText
        {
            get => (string)GetValue(EditableTextProperty);
            set => SetValue(EditableTextProperty, value);
        }

        public string NonEditableText
        {
            get => (string)GetValue(NonEditableTextProperty);
            set => SetValue(NonEditableTextProperty, value);
        }

        public event RoutedEventHandler Enter
        {
            add => AddHandler(EnterEvent, value);
            remove => RemoveHandler(EnterEvent, value);
        }

        public event LeaveRoutedEventHandler Leave
        {
            add => AddHandler(LeaveEvent, value);
            remove => RemoveHandler(LeaveEvent, value);
        }

        public InlineTextBox()
        {
            // Unloading ends any edit as canceled, which also releases any mouse capture the box
            // holds.
            Unloaded += OnUnloaded;
        }

        static InlineTextBox()
        {
            // Lets a theme style keyed on InlineTextBox apply instead of the plain TextBox style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(InlineTextBox), new FrameworkPropertyMetadata(typeof(InlineTextBox)));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Return ends the edit as accepted; marking it handled keeps the TextBox from
                // acting on the key.
                case Key.Return:
                    DoLeave(false);
                    e.Handled = true;
                    break;

                case Key.Escape:
                    DoLeave(true);
                    e.Handled = true;
                    break;

                default:
                    base.OnKeyDown(e);
                    break;
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Only an idle box enters editing, so focus returning during an edit does not reload
            // EditableText over the user's input.
            if (!IsEditable)
            {
                DoEnter();
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (IsEditable)
            {
                DoLeave(true);
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            var relativeToPoint = e.GetPosition(this);
            // The position is relative to this box; while the mouse is captured (see
            // OnMouseLeave), presses anywhere arrive here, and one outside the box's descendant
            // bounds cancels the edit. The check runs even when the box is idle, so Leave can be
            // raised then too.
            if (!VisualTreeHelper.GetDescendantBounds(this).Contains(relativeToPoint))
            {
                DoLeave(true);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // While editing, the button-up is marked handled so it stops bubbling to ancestors.
            if (IsEditable)
            {
                e.Handled = true;
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (IsEditable)
            {
                // Capturing the mouse when it leaves an editing box routes the next press here
                // wherever it lands, so the outside-press test in OnPreviewMouseLeftButtonDown can
                // end the edit.
                CaptureMouse();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DoLeave(true);
        }

        private void DoEnter()
        {
            // Text is loaded before IsEditable flips; the SelectAll at the end means the first
            // keystroke replaces the whole value.
            Text = EditableText;
            IsEditable = true;
            RaiseEnterEvent();
            Focus();
            SelectAll();
        }

        private void DoLeave(bool isCanceled)
        {
            // Raised first, while Text still holds the edited string and IsEditable is still true.
            RaiseLeaveEvent(isCanceled);
            IsEditable = false;
            Text = NonEditableText;
            // Drops the capture taken in OnMouseLeave.
            ReleaseMouseCapture();
        }

        private static void EditableTextPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var inlineTextBox = (InlineTextBox)obj;
            if (inlineTextBox.IsEditable)
            {
                inlineTextBox.Text = inlineTextBox.EditableText;
            }
        }

        private static void NonEditableTextPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var inlineTextBox = (InlineTextBox)obj;
            if (!inlineTextBox.IsEditable)
            {
                inlineTextBox.Text = inlineTextBox.NonEditableText;
            }
        }

        private void RaiseEnterEvent()
        {
            RaiseEvent(new RoutedEventArgs(EnterEvent, this));
        }

        private void RaiseLeaveEvent(bool isCanceled)
        {
            RaiseEvent(new LeaveRoutedEventArgs(LeaveEvent, this, isCanceled));
        }

        public delegate void LeaveRoutedEventHandler(object sender, LeaveRoutedEventArgs e);
        public class LeaveRoutedEventArgs : RoutedEventArgs
        {
            public LeaveRoutedEventArgs(RoutedEvent routedEvent, object source, bool isCanceled)
                : base(routedEvent, source)
            {
                IsCanceled = isCanceled;
            }

            /// <summary>
            /// True for Escape, lost focus, an outside press or unload; false only for Return.
            /// </summary>
            public bool IsCanceled { get; }
        }
    }
}
