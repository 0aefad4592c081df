/*
 * Declares a ContentControl with two dependency properties, CornerRadius (default 0 on every
 * corner) and BorderThickness (default 0.0), and points its default style key at its own type so
 * WPF looks up a theme style keyed to ClippingBorder for its look.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velocity.Controls
{
	public class ClippingBorder : ContentControl
	{
		public static readonly DependencyProperty CornerRadiusProperty;
		public static readonly DependencyProperty BorderThicknessProperty;

		static ClippingBorder ()
		{
			CornerRadiusProperty = DependencyProperty.Register ("CornerRadius", typeof(CornerRadius), typeof(ClippingBorder), new FrameworkPropertyMetadata (new CornerRadius (0)));

			// BorderThickness is one double rather than a Thickness, so it carries a single value.
			BorderThicknessProperty = DependencyProperty.Register ("BorderThickness", typeof(double), typeof(ClippingBorder), new FrameworkPropertyMetadata (0.0));

			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata (typeof (ClippingBorder), new FrameworkPropertyMetadata (typeof(ClippingBorder)));
		}

		public CornerRadius CornerRadius
		{
			get
			{
				return (CornerRadius)GetValue (CornerRadiusProperty);
			}

			set
			{
				SetValue (CornerRadiusProperty, value);
			}
		}

		public double BorderThickness
		{
			get
			{
				return (double)GetValue (BorderThicknessProperty);
			}

			set
			{
				SetValue (BorderThicknessProperty, value);
			}
		}
	}
}
