using System.Windows;

namespace Velocity.VisualState
{
    /// <summary>
    /// When enabled, changes the given elements visibility to <see cref="Visibility.Visible"/>.
    /// This stores its original value, and is restored when disabled. So, setting it to Hidden, or Collapsed in xaml will be overrided.
    /// </summary>
    internal class ShowEvents : IVisualStateEvents
    {
        public void OnEnableVisualState(DependencyObject obj, object value)
        {
            FrameworkElement control  = obj as FrameworkElement;

            if (control == null)
                return;

            // The original visibility is captured only on the first enable, so a repeated enable
            // cannot overwrite it with Visible.
            if (Show.GetDefaultVisibility(obj) == null)
            {
                Show.SetDefaultVisibility(obj, control.Visibility);
            }

            control.Visibility = Visibility.Visible;
        }

        public void OnDisableVisualState(DependencyObject obj, object value)
        {
            FrameworkElement control = obj as FrameworkElement;

            if (control == null)
                return;

            // Restores only when a value was captured, so a disable with no prior enable leaves
            // the visibility as it is.
            if (Show.GetDefaultVisibility(obj) != null)
            {
                control.Visibility = (Visibility)Show.GetDefaultVisibility(obj);
            }
        }
    }
}
