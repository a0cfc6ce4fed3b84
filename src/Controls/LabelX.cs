/*
 * Label subclass that adds three bindable properties: FontFamilyX, defaulting to
 * StaticDimensions.BaseFontName, and LeftMargine and RightMargine, defaulting to 10.0 and 0.0.
 * Each setter returns early when the value is unchanged, otherwise stores it and raises a
 * property-changed notification.
 */
using System;
using Xamarin.Forms;

namespace POEMate
{
	internal class LabelX : Label
	{
		public static readonly BindableProperty FontFamilyXProperty =
            BindableProperty.Create(nameof(FontFamilyX), typeof(string), typeof(LabelX), StaticDimensions.BaseFontName, BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) =>
            {
				var control = (LabelX)bindable;
			});
		public string FontFamilyX
		{
			get { return (string)GetValue(FontFamilyXProperty); }
			set
			{
				if (string.Equals(FontFamilyX, value)) return;
				SetValue(FontFamilyXProperty, value);
				OnPropertyChanged(nameof(FontFamilyX));
			}
		}

        /// <summary>
        /// The default is written as 10.0 rather than 10 because BindableProperty.Create checks
        /// that the default matches the declared double type, and a boxed int would be rejected.
        /// </summary>
        public static readonly BindableProperty LeftMargineProperty =
            BindableProperty.Create(nameof(LeftMargine), typeof(double), typeof(LabelX), 10.0);
		public double LeftMargine
		{
			get { return (double)GetValue(LeftMargineProperty); }
			set
			{
				if (LeftMargine == value) return;
				SetValue(LeftMargineProperty, value);
				OnPropertyChanged(nameof(LeftMargine));
			}
		}

        public static readonly BindableProperty RightMargineProperty =
            BindableProperty.Create(nameof(RightMargine), typeof(double), typeof(LabelX), 0.0);
		public double RightMargine
		{
			get { return (double)GetValue(RightMargineProperty); }
			set
			{
				if (RightMargine == value) return;
				SetValue(RightMargineProperty, value);
				OnPropertyChanged(nameof(RightMargine));
			}
		}
	}
}
