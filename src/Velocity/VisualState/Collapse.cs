/*
 * Attached properties that let any FrameworkElement compare a bound value against optional
 * EqualTo, NotEqualTo, GreaterThan and LessThan operands. Only Binding has a change callback,
 * OnBindingChanged. That callback converts each operand that is set to the runtime type of the new
 * value, compares them with dynamic operators and ORs the results. It passes the verdict, as an
 * enable or a disable call, to a shared static CollapseEvents instance along with the element and
 * the raw new value. The operands are read only inside that callback, so they must be set before
 * Binding changes, and changing them later triggers nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Velocity.VisualState
{
    public class Collapse : FrameworkElement
    {
        /// <summary>
        /// One instance shared by every element that uses these properties, so all enable and
        /// disable calls go through it.
        /// </summary>
        static CollapseEvents m_events = new CollapseEvents();

        public static readonly DependencyProperty BindingProperty = DependencyProperty.RegisterAttached("Binding", typeof(object), typeof (Collapse), new FrameworkPropertyMetadata(null, OnBindingChanged));

        public static object GetBinding(DependencyObject obj)
        {
            return obj.GetValue(BindingProperty);
        }

        public static void SetBinding(DependencyObject obj, object value)
        {
            obj.SetValue(BindingProperty, value);
        }

        public static readonly DependencyProperty DefaultVisibilityProperty = DependencyProperty.RegisterAttached("DefaultVisibility", typeof(Visibility?), typeof(Collapse), new FrameworkPropertyMetadata(null));

        public static Visibility? GetDefaultVisibility(DependencyObject obj)
        {
            return (Visibility?)obj.GetValue(DefaultVisibilityProperty);
        }

        public static void SetDefaultVisibility(DependencyObject obj, Visibility? value)
        {
            obj.SetValue(DefaultVisibilityProperty, value);
        }

        public static readonly DependencyProperty EqualToProperty = DependencyProperty.RegisterAttached("EqualTo", typeof(object), typeof(Collapse), new FrameworkPropertyMetadata(null));

        public static object GetEqualTo(DependencyObject obj)
        {
            return obj.GetValue(EqualToProperty);
        }

        public static void SetEqualTo(DependencyObject obj, object EqualTo)
        {
            obj.SetValue(EqualToProperty, EqualTo);
        }

        public static readonly DependencyProperty NotEqualToProperty = DependencyProperty.RegisterAttached("NotEqualTo", typeof(object), typeof(Collapse), new FrameworkPropertyMetadata(null));

        public static object GetNotEqualTo(DependencyObject obj)
        {
            return obj.GetValue(NotEqualToProperty);
        }

        public static void SetNotEqualTo(DependencyObject obj, object NotEqualTo)
        {
            obj.SetValue(NotEqualToProperty, NotEqualTo);
        }

        public static readonly DependencyProperty GreaterThanProperty = DependencyProperty.RegisterAttached("GreaterThan", typeof(object), typeof(Collapse), new FrameworkPropertyMetadata(null));

        public static object GetGreaterThan(DependencyObject obj)
        {
            return obj.GetValue(GreaterThanProperty);
        }

        public static void SetGreaterThan(DependencyObject obj, object GreaterThan) 
        {
            obj.SetValue(GreaterThanProperty, GreaterThan);
        }

        public static readonly DependencyProperty LessThanProperty = DependencyProperty.RegisterAttached("LessThan", typeof(object), typeof(Collapse), new FrameworkPropertyMetadata(null));

        public static object GetLessThan(DependencyObject obj)
        {
            return obj.GetValue(LessThanProperty);
        }

        public static void SetLessThan(DependencyObject obj, object LessThan)
        {
            obj.SetValue(LessThanProperty, LessThan);
        }

        /// <summary>
        /// Enum values become their string names, so an enum Binding is compared by name:
        /// Visibility.Hidden becomes "Hidden", and an EqualTo of "Hidden" then matches. Other types
        /// go through Convert.ChangeType, which parses strings (for example "3" becomes Int32 3)
        /// and throws when it cannot convert.
        /// </summary>
        static object _TypeConverter(object toConvert, Type type)
        {
            if(type.IsEnum)
            {
                return Convert.ChangeType(toConvert, typeof(string));
            }

            return Convert.ChangeType(toConvert, type);
        }

        internal static void OnBindingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fe = d as FrameworkElement;
            // On anything that is not a FrameworkElement the value is stored but never evaluated.
            if(fe == null)
            {
                return;
            }

            if (m_events == null)
            {
                return;
            }

            // A null new value fires neither event, so the last enable or disable call still
            // stands.
            if (e.NewValue != null)
            {
                // For an enum this yields a string, so every operand below is converted to string
                // as well.
                dynamic newValue = _TypeConverter(e.NewValue, e.NewValue.GetType());
                // Each test below can only set this to true, so the tests are ORed. For example,
                // Binding 5 with GreaterThan "3" and LessThan "1" enables, because 5 > 3. If no
                // operand is set, the result is disable.
                bool isEnabled = false;
                // The empty catch makes a failed conversion or an unsupported operator count as
                // false for that one test only, as with an EqualTo of "abc" against an Int32
                // Binding.
                try
                {
                    object equalTo = GetEqualTo(d);

                    if (equalTo != null)
                    {
                        dynamic converted = _TypeConverter(equalTo, newValue.GetType());
                        // The dynamic == binds to the runtime type's operator, so 5 and a
                        // converted 5 compare as equal numbers rather than as boxed references.
                        if (converted != null && newValue == converted)
                        {
                            isEnabled = true;
                        }
                    }
                }
                catch { }

                try
                {
                    object notEqualTo = GetNotEqualTo(d);

                    if (notEqualTo != null)
                    {
                        dynamic converted = _TypeConverter(notEqualTo, newValue.GetType());
                        if (converted != null && newValue != converted)
                        {
                            isEnabled = true;
                        }
                    }
                }
                catch { }

                try
                {
                    object greaterThan = GetGreaterThan(d);

                    if (greaterThan != null)
                    {
                        dynamic converted = _TypeConverter(greaterThan, newValue.GetType());
                        // Strings have no > or < operator, so the dynamic call throws and
                        // GreaterThan and LessThan never enable for string or enum values.
                        if (converted != null && newValue > converted)
                        {
                            isEnabled = true;
                        }
                    }
                }
                catch { }

                try
                {
                    object lessThan = GetLessThan(d);

                    if (lessThan != null)
                    {
                        dynamic converted = _TypeConverter(lessThan, newValue.GetType());
                        if (converted != null && newValue < converted)
                        {
                            isEnabled = true;
                        }
                    }
                }
                catch { }

                if(isEnabled)
                { 
                    // Passes the original e.NewValue, not the converted value, so an enum arrives
                    // as the enum rather than its name.
                    m_events.OnEnableVisualState(d, e.NewValue);
                }
                else
                {
                    m_events.OnDisableVisualState(d, e.NewValue);
                }
            }
        }
    }
}
