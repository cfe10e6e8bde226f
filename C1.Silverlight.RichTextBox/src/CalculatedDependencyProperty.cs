/*
 * Creates dependency properties whose values are computed from their owner, and keeps a static
 * table that maps each registered property to its calculation and an updating flag. Update writes
 * the calculated value back only when forced or when a binding is the local value. GetValue always
 * forces that recalculation before it reads. While the recalculated value is being written the
 * flag is set, so the change callback given to Register is skipped.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace C1.Silverlight.RichTextBox
{
    internal static class CalculatedDependencyProperty
    {
        public static DependencyProperty Register<Property, Owner>(string name, Action<Owner, Property> onChanged, Func<Owner, Property> calculate)
            where Owner : DependencyObject
        {
            // There is one Metadata per property, so its Updating flag is shared by every owner
            // instance of that property.
            Metadata metadata = new Metadata
            {
                Calculate = o => calculate((Owner)o)
            };
            DependencyProperty property = DependencyProperty.Register(name, typeof(Property), typeof(Owner), new PropertyMetadata((s, e) =>
            {
                if (!metadata.Updating)
                {
                    onChanged((Owner)s, (Property)e.NewValue);
                }
            }));
            _metadata[property] = metadata;
            return property;
        }

        public static void Update(DependencyObject obj, DependencyProperty property)
        {
            Update(obj, property, false);
        }
        public static void Update(DependencyObject obj, DependencyProperty property, bool force)
        {
            if (force || obj.ReadLocalValue(property) is BindingExpressionBase)
            {
                Metadata m = _metadata[property];
                m.Updating = true;
                obj.SetValue(property, m.Calculate(obj));
                m.Updating = false;
            }
        }

        public static Property GetValue<Property>(DependencyObject obj, DependencyProperty property)
        {
            Update(obj, property, true);
            return (Property)obj.GetValue(property);
        }

        private class Metadata
        {
            public bool Updating;
            public Func<object, object> Calculate;
        }
        private static Dictionary<DependencyProperty, Metadata> _metadata = new Dictionary<DependencyProperty, Metadata>();
    }
}
