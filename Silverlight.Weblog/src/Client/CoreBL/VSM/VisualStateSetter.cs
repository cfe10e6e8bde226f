namespace Silverlight.Weblog.Client.CoreBL.VSM
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Visual State setter.
    /// </summary>
    public class VisualStateSetter
    {
        /// <summary>
        /// The state dependency property.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.RegisterAttached("State", 
                                                typeof(string), 
                                                typeof(VisualStateSetter),
                                                new PropertyMetadata(StateChanged));

        /// <summary>
        /// Sets the state.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="state">The state.</param>
        public static void SetState(DependencyObject target, string state)
        {
            target.SetValue(StateProperty, state);
        }

        /// <summary>
        /// Gets the state of the target object..
        /// </summary>
        /// <param name="target">The target control.</param>
        /// <returns>The target state.</returns>
        public static string GetState(DependencyObject target)
        {
            // Returns null when the property was never set, because the metadata gives no default
            // value.
            return target.GetValue(StateProperty) as string;
        }

        /// <summary>
        /// Notifies when the state has changed and moves to the requested state.
        /// </summary>
        /// <param name="d">The DependencyObject (should be a control for visual state).</param>
        /// <param name="e">The DependencyPropertyChangedEventArgs.</param>
        private static void StateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The attached property can sit on any DependencyObject, but only a Control has visual
            // states. Anything else is ignored.
            var control = d as Control;
            string newState = e.NewValue as string;
            // Clearing the property or setting an empty string leaves the control in its current
            // state. Setting the same value again raises no change, so it won't replay a
            // transition.
            if (control == null || string.IsNullOrEmpty(newState))
            {
                return;
            }
            // true plays the defined transitions. An unknown state name makes GoToState return
            // false, which is ignored here.
            VisualStateManager.GoToState(control, newState, true);
        }
    }
}
