// Stand-in for Silverlight's System.Windows.VisualStateManager, VisualStateGroup and VisualState: a control's
// state groups are held on the control itself (there are no templates here); GoToState makes the named
// state its group's current state.
using System.Collections.Generic;
using System.Windows.Controls;

namespace System.Windows
{
    public static class VisualStateManager
    {
        public static readonly DependencyProperty VisualStateGroupsProperty =
            DependencyProperty.RegisterAttached("VisualStateGroups", typeof(List<VisualStateGroup>), typeof(VisualStateManager), null);

        public static List<VisualStateGroup> GetVisualStateGroups(FrameworkElement obj)
        {
            List<VisualStateGroup> groups = (List<VisualStateGroup>)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null)
            {
                groups = new List<VisualStateGroup>();
                obj.SetValue(VisualStateGroupsProperty, groups);
            }
            return groups;
        }

        /// <summary>
        /// Moves the control to the named state; false when none of its groups has that state.
        /// Transitions take no time here, so useTransitions changes nothing.
        /// </summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            foreach (VisualStateGroup group in GetVisualStateGroups(control))
            {
                foreach (VisualState state in group.States)
                {
                    if (state.Name == stateName)
                    {
                        group.CurrentState = state;
                        return true;
                    }
                }
            }
            return false;
        }
    }

    public class VisualStateGroup
    {
        private readonly List<VisualState> _states = new List<VisualState>();

        public string Name { get; set; }

        public List<VisualState> States
        {
            get { return _states; }
        }

        public VisualState CurrentState { get; internal set; }
    }

    public class VisualState
    {
        public string Name { get; set; }
    }
}
