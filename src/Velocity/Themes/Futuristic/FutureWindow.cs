/*
 * Window with its own theme style that routes the system close, maximize, minimize and restore
 * commands to the SystemCommands helpers, enabled according to ResizeMode. The user can move it by
 * pressing the left button in its top 28 units and dragging. An m_isDragging flag is armed on
 * mouse-down and drives DragMove on mouse-move. Mouse-up, a double click or the mouse leaving
 * clears the flag, and mouse-up and Escape also clear keyboard focus.
 */
using System.Windows;
using System.Windows.Input;

namespace Velocity.Themes.Futuristic
{
	public class FutureWindow : Window
	{
		// Height of the Title Bar portion of the window. This is where the window can be dragged to move.
		private const int m_dragMoveHeight = 28;

		// Is the user in the middle of a drag?
		private bool m_isDragging;

		static FutureWindow ()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata (typeof (FutureWindow), new FrameworkPropertyMetadata (typeof(FutureWindow)));
		}

		public FutureWindow ()
			: base ()
		{
			CommandBindings.Add (new CommandBinding (SystemCommands.CloseWindowCommand, OnCloseWindow));
			CommandBindings.Add (new CommandBinding (SystemCommands.MaximizeWindowCommand,
				OnMaximizeWindow,
				OnCanResizeWindow));
			CommandBindings.Add (new CommandBinding (SystemCommands.MinimizeWindowCommand,
				OnMinimizeWindow,
				OnCanMinimizeWindow));
			CommandBindings.Add (new CommandBinding (SystemCommands.RestoreWindowCommand,
				OnRestoreWindow,
				OnCanResizeWindow));
		}

		/// <summary>
		/// Maximize and restore need CanResize or CanResizeWithGrip; under CanMinimize or NoResize
		/// they are disabled.
		/// </summary>
		private void OnCanResizeWindow (object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (ResizeMode == ResizeMode.CanResize) | (ResizeMode == ResizeMode.CanResizeWithGrip);
		}

		/// <summary>
		/// Minimize stays enabled for every mode except NoResize.
		/// </summary>
		private void OnCanMinimizeWindow (object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = ResizeMode != ResizeMode.NoResize;
		}

		private void OnCloseWindow (object target, ExecutedRoutedEventArgs e)
		{
			SystemCommands.CloseWindow (this);
		}

		private void OnMaximizeWindow (object target, ExecutedRoutedEventArgs e)
		{
			SystemCommands.MaximizeWindow (this);
		}

		private void OnMinimizeWindow (object target, ExecutedRoutedEventArgs e)
		{
			SystemCommands.MinimizeWindow (this);
		}

		private void OnRestoreWindow (object target, ExecutedRoutedEventArgs e)
		{
			SystemCommands.RestoreWindow (this);
		}

		/// <summary>
		/// Example: a single left click at Y = 20 arms the drag, one at Y = 40 leaves the flag
		/// unchanged, and any repeated click disarms it.
		/// </summary>
		protected override void OnMouseDown (MouseButtonEventArgs e)
		{
			base.OnMouseDown (e);

			e.Handled = false;

			if (e.ChangedButton == MouseButton.Left)
			{
				if (e.ClickCount == 1)
				{
					if (e.GetPosition (this).Y <= m_dragMoveHeight)
					{
						m_isDragging = true;

						return;
					}
				}
				else
				{
					m_isDragging = false;
				}
			}
		}

		protected override void OnMouseUp (MouseButtonEventArgs e)
		{
			base.OnMouseUp (e);

			// Setting Handled back to false keeps the event visible to handlers that skip handled
			// events.
			e.Handled = false;

			if (e.ChangedButton == MouseButton.Left)
			{
				m_isDragging = false;
			}

			Keyboard.ClearFocus ();
		}

		protected override void OnMouseLeave (MouseEventArgs e)
		{
			base.OnMouseLeave (e);

			e.Handled = false;

			m_isDragging = false;
		}

		protected override void OnMouseMove (MouseEventArgs e)
		{
			base.OnMouseMove (e);

			e.Handled = false;

			// DragMove needs the left button held, so both the flag and the button state are
			// checked.
			if (m_isDragging && e.LeftButton == MouseButtonState.Pressed)
			{
				DragMove ();
			}
		}

		protected override void OnKeyUp (KeyEventArgs e)
		{
			base.OnKeyUp (e);

			e.Handled = false;

			if (e.Key == Key.Escape)
			{
				Keyboard.ClearFocus ();
			}
		}
	}
}
