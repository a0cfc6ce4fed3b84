/*
 * Adds a string bindable property, FontFamilyX, to a Button; its setter returns early when the
 * value is unchanged, otherwise stores it and raises a property-changed notification.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace POEMate
{
	internal class ButtonX : Button
	{
		public static readonly BindableProperty FontFamilyXProperty =
			BindableProperty.Create(nameof(FontFamilyX), typeof(string), typeof(ButtonX), string.Empty, BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) =>
			{
				var control = (ButtonX)bindable;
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
	}
}
