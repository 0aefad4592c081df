/*
 * Attached properties that turn a bound value into enable or disable notifications for a visual
 * state. When the Binding attached property changes to a non-null value on a FrameworkElement,
 * OnBindingChanged normalises that value and converts each comparison operand that is set to the
 * value's runtime type. It then tests the operands one by one. The outcome goes to a single static
 * ShowEvents instance along with the element and the raw new value. Only a Binding change starts
 * this evaluation, so the comparison properties must already be set when Binding changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Velocity.VisualState {
    public class Show : FrameworkElement {
        /// <summary>
        /// Shared by every element that uses these attached properties, so all notifications from
        /// all elements pass through this one object.
        /// </summary>
        static ShowEvents m_events = new ShowEvents();
        /// <summary>
        /// Only this property has a change callback; setting EqualTo, NotEqualTo, GreaterThan or
        /// LessThan alone never re-runs the evaluation.
        /// </summary>
        public static readonly DependencyProperty BindingProperty =
            DependencyProperty.RegisterAttached("Binding", typeof(object),
                typeof(Show), new FrameworkPropertyMetadata(null, OnBindingChanged));

        public static object GetBinding(DependencyObject obj) {
            return obj.GetValue(BindingProperty);
        }

        public static void SetBinding(DependencyObject obj, object value) {
            obj.SetValue(BindingProperty, value);
        }

        /// <summary>
        /// Nullable Visibility with a default of null.
        /// </summary>
        public static readonly DependencyProperty DefaultVisibilityProperty =
            DependencyProperty.RegisterAttached("DefaultVisibility", typeof(Visibility?),
                typeof(Show), new FrameworkPropertyMetadata(null));
        public static Visibility? GetDefaultVisibility(DependencyObject obj) {
            return (Visibility?)obj.GetValue(DefaultVisibilityProperty);
        }

        public static void SetDefaultVisibility(DependencyObject obj, Visibility? value) {
            obj.SetValue(DefaultVisibilityProperty, value);
        }


        /// <summary>
        /// The four operand properties default to null, and a null operand skips its test.
        /// </summary>
        public static readonly DependencyProperty EqualToProperty =
            DependencyProperty.RegisterAttached("EqualTo", typeof(object),
                typeof(Show), new FrameworkPropertyMetadata(null));
        public static object GetEqualTo(DependencyObject obj) {
            return obj.GetValue(EqualToProperty);
        }

        public static void SetEqualTo(DependencyObject obj, object EqualTo) {
            obj.SetValue(EqualToProperty, EqualTo);
        }

        public static readonly DependencyProperty NotEqualToProperty =
            DependencyProperty.RegisterAttached("NotEqualTo", typeof(object),
                typeof(Show), new FrameworkPropertyMetadata(null));
        public static object GetNotEqualTo(DependencyObject obj) {
            return obj.GetValue(NotEqualToProperty);
        }

        public static void SetNotEqualTo(DependencyObject obj, object NotEqualTo) {
            obj.SetValue(NotEqualToProperty, NotEqualTo);
        }

        public static readonly DependencyProperty GreaterThanProperty =
             DependencyProperty.RegisterAttached("GreaterThan", typeof(object),
                 typeof(Show), new FrameworkPropertyMetadata(null));
        public static object GetGreaterThan(DependencyObject obj) {
            return obj.GetValue(GreaterThanProperty);
        }

        public static void SetGreaterThan(DependencyObject obj, object GreaterThan) {
            obj.SetValue(GreaterThanProperty, GreaterThan);
        }

        public static readonly DependencyProperty LessThanProperty =
             DependencyProperty.RegisterAttached("LessThan", typeof(object),
                 typeof(Show), new FrameworkPropertyMetadata(null));
        public static object GetLessThan(DependencyObject obj) {
            return obj.GetValue(LessThanProperty);
        }

        public static void SetLessThan(DependencyObject obj, object LessThan) {
            obj.SetValue(LessThanProperty, LessThan);
        }

        /// <summary>
        /// Converts with Convert.ChangeType, but enum targets become strings. For an enum value the
        /// converter returns its name as a string, so an EqualTo operand in XAML written as that
        /// name is turned into a matching string.
        /// </summary>
        private static object _TypeConverter(object toConvert, Type type) {
            if (type.IsEnum) {
                return Convert.ChangeType(toConvert, typeof(string));
            }

            return Convert.ChangeType(toConvert, type);
        }
        /// <summary>
        /// Ignores targets that are not FrameworkElements and ignores null new values, raising
        /// nothing in either case.
        /// </summary>
        internal static void OnBindingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var element = d as FrameworkElement;
            if (element == null) return;

            if (m_events == null) return;
            
            if (e.NewValue != null) {
                // Typed dynamic so that the comparisons below bind at runtime against the
                // converted type. Because of the enum rule this type is string for an enum value.
                dynamic newValue = _TypeConverter(e.NewValue, e.NewValue.GetType());

                // The tests are combined with OR. Any single test that passes enables the state,
                // and none can switch it back off. For example, with EqualTo 5 and LessThan 3, a
                // bound 4 fails the first test but the state stays enabled only if one test
                // succeeds.
                bool isEnabled = false;
                // A failed conversion or comparison throws, and the empty catch swallows it, so
                // that test simply leaves isEnabled unchanged. Each test has its own try block so
                // that a failure in one does not skip the others.
                try {
                    var equalTo = GetEqualTo(d);
                    if (equalTo != null) {
                        // Operands usually arrive as strings from XAML. Converting "5" to the type
                        // of a bound Int32 yields 5.
                        var convertedEqualTo = _TypeConverter(equalTo, newValue.GetType());

                        if (convertedEqualTo != null) {
                            if (newValue == convertedEqualTo) {
                                isEnabled = true;
                            }
                        }
                    }
                } catch { }

                try {
                    var notEqualTo = GetNotEqualTo(d);
                    if (notEqualTo != null) {
                        var convertedNotEqualTo = _TypeConverter(notEqualTo, newValue.GetType());

                        if (convertedNotEqualTo != null) {
                            if (newValue != convertedNotEqualTo) {
                                isEnabled = true;
                            }
                        }
                    }
                } catch { }

                try {
                    var greaterThan = GetGreaterThan(d);
                    if (greaterThan != null) {
                        var convertedGreaterThan = _TypeConverter(greaterThan, newValue.GetType());

                        if (convertedGreaterThan != null) {
                            // The > and < operators are resolved at runtime. A type without these
                            // operators throws and is caught below.
                            if (newValue > convertedGreaterThan) {
                                isEnabled = true;
                            }
                        }
                    }
                } catch { }

                try {
                    var lessThan = GetLessThan(d);
                    if (lessThan != null) {
                        var convertedLessThan = _TypeConverter(lessThan, newValue.GetType());

                        if (convertedLessThan != null) {
                            if (newValue < convertedLessThan) {
                                isEnabled = true;
                            }
                        }
                    }
                } catch { }

                // Passes the unconverted e.NewValue rather than the normalised value, so listeners
                // see the original enum or number.
                if (isEnabled) {
                    m_events.OnEnableVisualState(d, e.NewValue);
                }
                else {
                    m_events.OnDisableVisualState(d, e.NewValue);
                }
            }
        }
    }
}
