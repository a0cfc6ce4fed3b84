/*
 * Collapsible section header: tapping it flips Expanded, which swaps the plus/minus icon and title
 * color, then forwards the tap through Clicked. Title and Expanded are bindable properties whose
 * change callbacks push new values into the XAML-defined TitleLabel and SignIcon.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POEMate
{
	public partial class DrawerHeader : ContentView
	{
		public DrawerHeader()
		{
			InitializeComponent();

			// Expanded defaults to true, so the visuals are set to the expanded look here to match
			// it before any change callback has run.
			Expand(true);
		}

		public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(DrawerHeader), "", BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) =>
            {
				var control = (DrawerHeader)bindable;
                control.TitleLabel.Text = (string)newvalue;
            });

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set
			{
				if (string.Equals(Title, value)) return;
				SetValue(TitleProperty, value);
				OnPropertyChanged(nameof(Title));
			}
		}

		public static readonly BindableProperty ExpandedProperty =
            BindableProperty.Create(nameof(Expanded), typeof(bool), typeof(DrawerHeader), true, BindingMode.OneWay, propertyChanged: (bindable, oldvalue, newvalue) =>
			{
				var control = (DrawerHeader)bindable;
				control.Expand((bool)newvalue);
			});

		public bool Expanded
		{
			get { return (bool)GetValue(ExpandedProperty); }
			set
			{
				if (Expanded == value) return;
                SetValue(ExpandedProperty, value);
				OnPropertyChanged(nameof(Expanded));
			}
		}

		void HeaderTapped(object sender, EventArgs e)
		{
			// Toggling goes through the property so its change callback updates the icon and color
			// before Clicked handlers run and see the new state.
			this.Expanded = !Expanded;
			this.Clicked?.Invoke(sender, e);
		}

        private void Expand(bool ShouldExpand)
		{
			if (ShouldExpand)
			{
                SignIcon.Source = "minus.png";
				TitleLabel.TextColor = Color.FromHex("#EAEAEA");

            }
			else
			{
                SignIcon.Source = "plus.png";
				TitleLabel.TextColor = Color.FromHex("#ABB0B6");
			}
		}

		public event EventHandler Clicked;
	}
}
