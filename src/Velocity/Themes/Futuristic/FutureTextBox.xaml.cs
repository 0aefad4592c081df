/*
 * TextBox with its own Background and PlaceholderText properties. While the placeholder is
 * non-empty, TextChanged, GotFocus and LostFocus handlers keep the internal HasBeenEmptyThisFocus
 * flag true from the moment the focused text is empty until focus is lost.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Velocity.Themes.Futuristic
{
	public class FutureTextBox : TextBox
	{
		/// <summary>
		/// Hides Control.Background with a separate property that defaults to Transparent.
		/// </summary>
		public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register ("Background", typeof(Brush), typeof(FutureTextBox), new FrameworkPropertyMetadata (Brushes.Transparent));

		public static readonly DependencyProperty PlaceholderTextProperty =
			DependencyProperty.Register ("PlaceholderText", typeof(string), typeof(FutureTextBox),
				new FrameworkPropertyMetadata ("", OnPlaceholderTextChange));

		internal static readonly DependencyProperty HasBeenEmptyThisFocusProperty =
			DependencyProperty.Register ("HasBeenEmptyThisFocus", typeof(bool), typeof(FutureTextBox), new FrameworkPropertyMetadata (false));

		static FutureTextBox ()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata (typeof (FutureTextBox), new FrameworkPropertyMetadata (typeof(FutureTextBox)));
		}

		public Brush Background
		{
			get { return (Brush)GetValue (BackgroundProperty); }
			set { SetValue (BackgroundProperty, value); }
		}

		public string PlaceholderText
		{
			get { return (String)GetValue (PlaceholderTextProperty); }
			set { SetValue (PlaceholderTextProperty, value); }
		}

		private static void OnPlaceholderTextChange (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Any TextBox passes this guard, but each handler then ignores senders that are not
			// FutureTextBox.
			TextBox textBox = d as TextBox;
			if (textBox == null)
			{
				return;
			}

			// The handlers capture nothing, so the delegates built on each change equal the earlier
			// ones and the removals in the else branch detach them.
			TextChangedEventHandler textChangedHandler = delegate (object sender, TextChangedEventArgs te) 
			{
				var ctrl = sender as FutureTextBox;
				if (ctrl == null)
				{
					return;
				}
				// While focused, clearing the text raises the flag; typing again leaves it set.
				if (ctrl.IsFocused && ctrl.Text == "")
				{
					ctrl.HasBeenEmptyThisFocus = true;
				}
			};

			RoutedEventHandler gotFocusHandler = delegate (object sender, RoutedEventArgs re) 
			{
				var ctrl = sender as FutureTextBox;
				if (ctrl == null)
				{
					return;
				}
				if (ctrl.Text == "")
				{
					ctrl.HasBeenEmptyThisFocus = true;
				}
			};

			RoutedEventHandler lostFocusHandler = delegate (object sender, RoutedEventArgs re) 
			{
				var ctrl = sender as FutureTextBox;
				if (ctrl == null)
				{
					return;
				}
				ctrl.HasBeenEmptyThisFocus = false;
			};

			// Worked example: "" to "Name" attaches the handlers, "Name" to "Email" returns early
			// with them still attached, and "Name" to "" or null detaches them.
			if (e.NewValue != null && (string)e.NewValue != string.Empty)
			{
				// Added once, when the placeholder stops being empty.
				if (!string.IsNullOrEmpty ((string)e.OldValue))
				{
					return;
				}
				textBox.TextChanged += textChangedHandler;
				textBox.GotFocus += gotFocusHandler;
				textBox.LostFocus += lostFocusHandler;
			}
			else
			{
				textBox.TextChanged -= textChangedHandler;
				textBox.GotFocus -= gotFocusHandler;
				textBox.LostFocus -= lostFocusHandler;

				return;
			}
		}

		/// <summary>
		/// Internal, so only code in this assembly can read or set the flag; the placeholder
		/// handlers change it.
		/// </summary>
		internal bool HasBeenEmptyThisFocus
		{
			get { return (bool)GetValue (HasBeenEmptyThisFocusProperty); }
			set { SetValue (HasBeenEmptyThisFocusProperty, value); }
		}
	}
}
