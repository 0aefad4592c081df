/*
 * Collapses a FrameworkElement when its visual state turns on and later restores the Visibility it
 * had before; the value argument is ignored.
 */
using System.Windows;

namespace Velocity.VisualState
{
    internal class CollapseEvents : IVisualStateEvents
    {
        public void OnEnableVisualState(DependencyObject obj, object value)
        {
            var element = obj as FrameworkElement;
            if (element == null) return;

            // Saves only once, so a second enable doesn't record Collapsed as the original.
            if(!Collapse.GetDefaultVisibility(obj).HasValue)
                Collapse.SetDefaultVisibility(obj, element.Visibility);

            element.Visibility = Visibility.Collapsed;
        }

        public void OnDisableVisualState(DependencyObject obj, object value)
        {
            var element = obj as FrameworkElement;
            if (element == null) return;

            var defaultVisibility = Collapse.GetDefaultVisibility(obj);
            // If enable never ran, nothing was saved and Visibility stays unchanged.
            if(defaultVisibility.HasValue)
                element.Visibility = defaultVisibility.Value;
        }
    }
}
