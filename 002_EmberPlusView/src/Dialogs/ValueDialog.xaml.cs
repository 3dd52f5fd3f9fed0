/*
 * Shows an editable argument value in a modal window and closes it with a true dialog result when
 * the user confirms. Once the window has loaded, it finds the value text box inside the argument
 * template, selects and focuses its text, and wires the keyboard. Return confirms the dialog like
 * the OK button. Shift+Return is left to a key binding, which inserts a line break for string,
 * octet and void arguments.
 */
using System;
using System.Windows;
using System.Windows.Input;
using EmberPlusView.Model;
using Lanrotor.Common.Gui.Wpf.Extensions;
using Lanrotor.Common.Types;

namespace EmberPlusView.Dialogs
{
	public partial class ValueDialog : Window
	{
		public ValueDialog()
		{
			InitializeComponent();
			Loaded += OnLoaded;
		}

		/// <summary>
		/// Backed by a dependency property so the XAML template can bind to the edited argument.
		/// </summary>
		public ArgumentItem Argument
		{
			get => (ArgumentItem) GetValue(ArgumentProperty);
			set => SetValue(ArgumentProperty, value);
		}

		public static readonly DependencyProperty ArgumentProperty = DependencyProperty.Register("Argument", typeof(ArgumentItem), typeof(ValueDialog), new FrameworkPropertyMetadata());

		/// <summary>
		/// Runs on Loaded because the templated text box is only in the visual tree after the
		/// template has been applied; before that the lookup finds nothing.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			var textbox = argumentTemplatePresenter.FindVisualChild<System.Windows.Controls.TextBox>("valueTextBox");

			if (textbox != null)
			{
				textbox.PreviewKeyDown += (keyDownSender, keyDownEvent) =>
					{
						if (keyDownEvent.Key == Key.Return)
						{
							// With Shift held the event stays unhandled, so it goes on to the
							// Shift+Return key binding added below.
							if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
							{
								keyDownEvent.Handled = false;
							}
							else
							{
								// Marking the event handled stops the text box from also taking
								// the Return key as input.
								keyDownEvent.Handled = true;
								OkButton_Click(okButton, new RoutedEventArgs());
							}
						}
					};

				textbox.SelectAll();
				textbox.Focus();

				textbox.InputBindings.Add(new KeyBinding(new ValueDialogCommand(this) { ExecuteDelegate = OnShiftEnter }, new KeyGesture(Key.Return, ModifierKeys.Shift)));
			}
		}

		/// <summary>
		/// Only text-like types get a line break; for every other type, Shift+Return does nothing.
		/// </summary>
		private void OnShiftEnter()
		{
			switch (Argument.Type)
			{
				case VariantType.String:
				case VariantType.Octets:
				case VariantType.Void:

					var textbox = argumentTemplatePresenter.FindVisualChild<System.Windows.Controls.TextBox>("valueTextBox");
					if (textbox != null)
					{
						var caret = textbox.CaretIndex;
						// Rewriting Text resets the caret, so the old caret position is saved
						// first and then restored past the new line.
						textbox.Text = textbox.Text.Insert(textbox.CaretIndex, Environment.NewLine);
						// Moves the caret past the inserted Environment.NewLine, which is
						// two characters on Windows.
						textbox.CaretIndex = caret + Environment.NewLine.Length;
					}
					break;
			}
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		/// <summary>
		/// Minimal command that always reports it can execute and forwards Execute to a delegate;
		/// it throws if no delegate has been set.
		/// </summary>
		private class ValueDialogCommand : ICommand
		{
			private readonly ValueDialog _window;

			public Action ExecuteDelegate { get; set; }

			public ValueDialogCommand(ValueDialog window)
			{
				_window = window;
			}

			public event EventHandler CanExecuteChanged = (a, b) => { };

			public bool CanExecute(object parameter)
			{
				return true;
			}

			public void Execute(object parameter)
			{
				if (ExecuteDelegate != null)
				{
					ExecuteDelegate();
				}
				else
				{
					throw new InvalidOperationException();
				}
			}
		}
	}
}
