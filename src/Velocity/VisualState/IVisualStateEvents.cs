using System.Windows;

namespace Velocity.VisualState
{
    /// <summary>
    /// A special class that runs when a <see cref="VisualStateActionBase"/>'s OnEnabled and OnDisabled methods are called.
    /// <para>
    /// Useful when you need to do something that VSM does not normally allow.
    /// </para>
    /// </summary>
    public interface IVisualStateEvents
    {
        /// <summary>
        /// Called when a <see cref="VisualStateActionBase"/>'s OnEnabled method runs.
        /// </summary>
        void OnEnableVisualState(DependencyObject obj, object value);

        /// <summary>
        /// Called when a <see cref="VisualStateActionBase"/>'s OnDisabled method is called
        /// </summary>
        void OnDisableVisualState(DependencyObject obj, object value);
    }
}
