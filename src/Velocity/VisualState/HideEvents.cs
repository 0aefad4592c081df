/*
 * Hides a WPF element while a visual state is on and restores its earlier visibility when it turns
 * off, keeping that visibility in Hide's default-visibility value.
 */
using System.Windows;

namespace Velocity.VisualState
{
    internal class HideEvents : IVisualStateEvents
    {

        public void OnEnableVisualState(DependencyObject obj, object value)
        {
            var element = obj as FrameworkElement;
            if (element == null)
                return;

            // Recorded only once, so enabling twice keeps the original rather than Hidden.
            if (!Hide.GetDefaultVisibility(obj).HasValue)
                Hide.SetDefaultVisibility(obj, element.Visibility);

            element.Visibility = Visibility.Hidden;
        }
        public void OnDisableVisualState(DependencyObject obj, object value)
        {
            var element = obj as FrameworkElement;
            if (element == null)
                return;

            // With nothing recorded, visibility stays unchanged.
            if (Hide.GetDefaultVisibility(obj).HasValue)
                element.Visibility = Hide.GetDefaultVisibility(obj).Value;

        }
    }
}
