/*
 * Wraps the XAML-defined PasswordBox pwdBox, a Watermark element, a grid and a submit button, and
 * exposes bindable state: password length, placeholder text, a settable visibility mirror and a
 * flag for the box having been empty during the current focus. Handlers on pwdBox keep
 * PasswordLength and HasBeenEmptyThisFocus current and switch the grid's visual states. The submit
 * button is re-raised as this control's bubbling Click event. The control and its inner parts bind
 * to this instance.
 */
using System;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Velocity.Themes.Futuristic
{
	/// <summary>
	/// Interaction logic for FuturePasswordBox.xaml
	/// </summary>
	public partial class FuturePasswordBox : UserControl
	{
		/// <summary>
		/// Bubbling routed event raised when the submit button is clicked; the Click accessors add
		/// and remove handlers on it.
		/// </summary>
		public static readonly RoutedEvent ClickEvent =
			EventManager.RegisterRoutedEvent ("Click", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof(FuturePasswordBox));

		public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register ("Background", typeof(Brush), typeof(FuturePasswordBox), new FrameworkPropertyMetadata (Brushes.Transparent));

		/// <summary>
		/// Settable IsVisible that hides UIElement.IsVisible; its change callback raises this
		/// class's own IsVisibleChanged event rather than UIElement's.
		/// </summary>
		public static readonly DependencyProperty IsVisibleProperty =
			DependencyProperty.Register ("IsVisible", typeof(Boolean), typeof(FuturePasswordBox),
				new FrameworkPropertyMetadata (false, OnIsVisibleChanged));

		public static readonly DependencyProperty PlaceholderTextProperty =
			DependencyProperty.Register ("PlaceholderText", typeof(string), typeof(FuturePasswordBox),
				new FrameworkPropertyMetadata (""));

		/// <summary>
		/// Holds only the character count of the password, never its text, for bindings.
		/// </summary>
		public static readonly DependencyProperty PasswordLengthProperty =
			DependencyProperty.Register ("PasswordLength", typeof(int), typeof(FuturePasswordBox), new UIPropertyMetadata (0));

		public static readonly DependencyProperty HasBeenEmptyThisFocusProperty =
			DependencyProperty.Register ("HasBeenEmptyThisFocus", typeof(bool), typeof(FuturePasswordBox), new FrameworkPropertyMetadata (false));

		static FuturePasswordBox ()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata (typeof (FuturePasswordBox), new FrameworkPropertyMetadata (typeof(FuturePasswordBox)));
		}

		public FuturePasswordBox ()
		{
			// InitializeComponent must run first, since it creates pwdBox and Watermark, which the
			// next statements use.
			InitializeComponent ();

			DataContext = this;
			pwdBox.DataContext = this;
			Watermark.DataContext = this;

			// Clears the inherited Control.Background, which is separate from the Background
			// property declared on this class.
			base.Background = null;

			// Seeds the mirror from UIElement.IsVisible; later changes arrive through
			// pwdBox_IsVisibleChanged.
			IsVisible = base.IsVisible;
		}

		public SecureString SecurePassword
		{
			get { return pwdBox.SecurePassword; }
		}

		public event RoutedEventHandler Click
		{
			add { AddHandler (ClickEvent, value); }
			remove { RemoveHandler (ClickEvent, value); }
		}

		public void Clear ()
		{
			pwdBox.Clear ();
		}

		public Brush Background
		{
			get { return (Brush)GetValue (BackgroundProperty); }
			set { SetValue (BackgroundProperty, value); }
		}

		/// <summary>
		/// Hides UIElement.Focus to send focus to the inner box; a call through a UIElement
		/// reference still reaches the base method.
		/// </summary>
		public new void Focus ()
		{
			pwdBox.Focus ();
		}

		protected static void OnIsVisibleChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			FuturePasswordBox ctrl = d as FuturePasswordBox;
			if (ctrl != null && ctrl.IsVisibleChanged != null)
			{
				ctrl.IsVisibleChanged (ctrl, e);
			}
		}

		public Boolean IsVisible
		{
			get { return (Boolean)GetValue (IsVisibleProperty); }
			set { SetValue (IsVisibleProperty, value); }
		}

		public event DependencyPropertyChangedEventHandler IsVisibleChanged;

		public string PlaceholderText
		{
			get { return (String)GetValue (PlaceholderTextProperty); }
			set { SetValue (PlaceholderTextProperty, value); }
		}

		public Int32 PasswordLength
		{
			get { return (Int32)GetValue (PasswordLengthProperty); }
			set { SetValue (PasswordLengthProperty, value); }
		}

		public Boolean HasBeenEmptyThisFocus
		{
			get { return (Boolean)GetValue (HasBeenEmptyThisFocusProperty); }
			set { SetValue (HasBeenEmptyThisFocusProperty, value); }
		}

		private void pwdBox_PasswordChanged (object sender, RoutedEventArgs e)
		{
			// Only the length is read and the SecureString is disposed at once; e.g. deleting the
			// last character gives length 0 and sets the flag to true, which this handler never
			// clears.
			using (SecureString str = pwdBox.SecurePassword)
			{
				this.SetValue (PasswordLengthProperty, str.Length);

				if (str.Length == 0)
				{
					this.SetValue (HasBeenEmptyThisFocusProperty, true);
				}
			}
		}

		/// <summary>
		/// Entering focus on an empty box raises the flag before the grid moves to its Focused
		/// visual state.
		/// </summary>
		private void pwdBox_GotFocus (object sender, RoutedEventArgs e)
		{
			using (SecureString str = pwdBox.SecurePassword)
			{
				if (str.Length == 0)
				{
					this.SetValue (HasBeenEmptyThisFocusProperty, true);
				}
			}

			VisualStateManager.GoToElementState (grid, "Focused", true);
		}

		private void pwdBox_LostFocus (object sender, RoutedEventArgs e)
		{
			// Losing focus is the only place the flag is set back to false.
			this.SetValue (HasBeenEmptyThisFocusProperty, false);

			VisualStateManager.GoToElementState (grid, "Unfocused", true);
		}

		private void UserControl_MouseLeftButtonUp (object sender, MouseButtonEventArgs e)
		{
			pwdBox.Focus ();
		}

		/// <summary>
		/// Mirrors pwdBox's visibility into IsVisible, whose callback raises IsVisibleChanged.
		/// </summary>
		private void pwdBox_IsVisibleChanged (object sender, DependencyPropertyChangedEventArgs e)
		{
			IsVisible = (Boolean)e.NewValue;
		}

		private void grid_MouseEnter (object sender, MouseEventArgs e)
		{
			VisualStateManager.GoToElementState (grid, "MouseOver", true);
		}

		private void grid_MouseLeave (object sender, MouseEventArgs e)
		{
			VisualStateManager.GoToElementState (grid, "Normal", true);
		}

		private void btnSubmit_Click (object sender, RoutedEventArgs e)
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs (FuturePasswordBox.ClickEvent);
			RaiseEvent (newEventArgs);
		}
	}
}
