/*
 * Attached properties that switch a visual state on an element according to a bound value. Setting
 * Binding on a FrameworkElement runs OnBindingChanged. It reads the EqualTo, NotEqualTo,
 * GreaterThan and LessThan values already set on that element, converts each one to the runtime
 * type of the bound value and compares them. If any test matches, it calls OnEnableVisualState on
 * one shared HideEvents instance; otherwise it calls OnDisableVisualState. The criterion
 * properties have no change callback, so they must be in place before Binding changes for them to
 * take effect.
 */
using System;
using System.Windows;

namespace Velocity.VisualState
{

    /// <summary>
    /// All members are static, so the class is used only through its attached properties and the
    /// change callback.
    /// </summary>
    public class Hide : FrameworkElement
    {
        /// <summary>
        /// One instance is shared by every element that uses these properties; OnBindingChanged
        /// passes it the element and the raw bound value.
        /// </summary>
        static HideEvents m_events = new HideEvents();
        /// <summary>
        /// The default is null, and the callback runs when the effective value changes; a change
        /// back to null calls neither event method.
        /// </summary>
        public static readonly DependencyProperty BindingProperty =
            DependencyProperty.RegisterAttached("Binding", typeof(object), typeof(Hide), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnBindingChanged)));

        public static object GetBinding(DependencyObject obj)
        {
            return obj.GetValue(BindingProperty);
        }

        public static void SetBinding(DependencyObject obj, object value)
        {
            obj.SetValue(BindingProperty, value);
        }

        public static readonly DependencyProperty DefaultVisibilityProperty =
            DependencyProperty.RegisterAttached("DefaultVisibility", typeof(Visibility?), typeof(Hide), new FrameworkPropertyMetadata(null));

        public static Visibility? GetDefaultVisibility(DependencyObject obj)
        {
            return (Visibility?)obj.GetValue(DefaultVisibilityProperty);
        }

        public static void SetDefaultVisibility(DependencyObject obj, Visibility? value)
        {
            obj.SetValue(DefaultVisibilityProperty, value);
        }

        /// <summary>
        /// The criteria below accept any object and are converted to the bound value's type only
        /// during evaluation, so a string such as "3" works against an int binding.
        /// </summary>
        public static readonly DependencyProperty EqualToProperty =
            DependencyProperty.RegisterAttached("EqualTo", typeof(object), typeof(Hide), new FrameworkPropertyMetadata(null));

        public static object GetEqualTo(DependencyObject obj)
        {
            return obj.GetValue(EqualToProperty);
        }

        public static void SetEqualTo(DependencyObject obj, object EqualTo)
        {
            obj.SetValue(EqualToProperty, EqualTo);
        }



        public static readonly DependencyProperty NotEqualToProperty =
            DependencyProperty.RegisterAttached("NotEqualTo", typeof(object), typeof(Hide), new FrameworkPropertyMetadata(null));

        public static object GetNotEqualTo(DependencyObject obj)
        {
            return obj.GetValue(NotEqualToProperty);
        }

        public static void SetNotEqualTo(DependencyObject obj, object NotEqualTo)
        {
            obj.SetValue(NotEqualToProperty, NotEqualTo);
        }



        public static readonly DependencyProperty GreaterThanProperty =
            DependencyProperty.RegisterAttached("GreaterThan", typeof(object), typeof(Hide), new FrameworkPropertyMetadata(null));

        public static object GetGreaterThan(DependencyObject obj)
        {
            return obj.GetValue(GreaterThanProperty);
        }

        public static void SetGreaterThan(DependencyObject obj, object GreaterThan)
        {
            obj.SetValue(GreaterThanProperty, GreaterThan);
        }




        public static readonly DependencyProperty LessThanProperty =
            DependencyProperty.RegisterAttached("LessThan", typeof(object), typeof(Hide), new FrameworkPropertyMetadata(null));

        public static object GetLessThan(DependencyObject obj)
        {
            return obj.GetValue(LessThanProperty);
        }

        public static void SetLessThan(DependencyObject obj, object LessThan)
        {
            obj.SetValue(LessThanProperty, LessThan);
        }



        /// <summary>
        /// Converts with Convert.ChangeType, except that an enum target becomes string. The bound
        /// value passes through here with its own type first, so an enum binding becomes its name
        /// and every criterion is then compared as a string.
        /// </summary>
        private static object _TypeConverter(object toConvert, Type type)
        {
            // For example, binding Color.Red with EqualTo "Red": both become "Red", and string ==
            // compares by value, so they match.
            if (type.IsEnum)
            {   // So enums will hide if the value is equal to or not-equal to the 
                // string version of the same enum name
                return Convert.ChangeType(toConvert, typeof(string));
            }
            // Throws when the value cannot be converted, such as "abc" to Int32; the try around
            // each criterion absorbs that.
            return Convert.ChangeType(toConvert, type);
        }

        /// <summary>
        /// The criteria are joined with OR: each of the four blocks can only set the flag to true.
        /// If none matches, the flag stays false and the state is disabled.
        /// </summary>
        internal static void OnBindingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = d as FrameworkElement;
            if (element == null)
            {
                return;
            }

            if (m_events == null)
            {
                return;
            }

            // A null bound value skips evaluation entirely.
            if (e.NewValue != null)
            {
                // Declared dynamic so that ==, !=, > and < resolve at run time against the
                // converted type, for example integer comparison for a boxed int.
                dynamic newValue = _TypeConverter(e.NewValue, e.NewValue.GetType());
                bool setVisibilityState = false;

                // Each criterion has its own try, so a failed conversion or an operator the type
                // lacks (such as > on strings) counts as no match and the remaining criteria still
                // run.
                try
                {
                    object equalTo = GetEqualTo(d);
                    if (equalTo != null)
                    {
                        dynamic convertedEqualTo = _TypeConverter(equalTo, newValue.GetType());

                        if (convertedEqualTo != null)
                        {
                            // Binding 5 with EqualTo "5": the criterion converts to int 5, and 5
                            // == 5 sets the flag.
                            if (newValue == convertedEqualTo)
                            {
                                setVisibilityState = true;
                            }
                        }
                    }
                }
                catch
                {
                }

                try
                {
                    object notEqualTo = GetNotEqualTo(d);
                    if (notEqualTo != null)
                    {
                        dynamic convertedNotEqualTo = _TypeConverter(notEqualTo, newValue.GetType());
                        if (convertedNotEqualTo != null)
                        {
                            // With NotEqualTo "0", a binding of 0 leaves the flag unchanged while
                            // 7 sets it.
                            if (newValue != convertedNotEqualTo)
                            {
                                setVisibilityState = true;
                            }
                        }
                    }
                }
                catch
                {
                }

                try
                {
                    object greaterThan = GetGreaterThan(d);
                    if (greaterThan != null)
                    {
                        dynamic convertedGreaterThan = _TypeConverter(greaterThan, newValue.GetType());
                        if (convertedGreaterThan != null)
                        {
                            // Binding 5 with GreaterThan "3" converts the criterion to 3, and 5 >
                            // 3 sets the flag; GreaterThan "5" would not.
                            if (newValue > convertedGreaterThan)
                            {
                                setVisibilityState = true;
                            }
                        }
                    }
                }
                catch
                {
                }

                try
                {
                    object lessThan = GetLessThan(d);
                    if (lessThan != null)
                    {
                        dynamic convertedLessThan = _TypeConverter(lessThan, newValue.GetType());
                        if (convertedLessThan != null)
                        {
                            // The comparison is strict, so a LessThan equal to the bound value
                            // does not match.
                            if (newValue < convertedLessThan)
                            {
                                setVisibilityState = true;
                            }
                        }
                    }
                }
                catch
                {
                }

                // The handler receives the original e.NewValue, not the converted one, so an enum
                // binding still arrives as an enum.
                if (setVisibilityState)
                {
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
